/*
 * Drives token selling on the main scene, first loading the saved payout details from PlayFab user
 * data on Start. SellToken shows a prompt, and on confirm it checks the balance and the entered
 * id. It then saves the id to user data, and only after that save succeeds does it buy the
 * matching sell pack through PlayFabInventoryManager. That purchase's success calls
 * OnTokenConsumedSuccessfully, which sends tokenNbr, the payment name and the stored id to
 * FireBaseManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PlayFab.ClientModels;
using PlayFab;
using Firebase.Database;
using Firebase.Auth;
using UnityEngine.UI;

public class TokenSellManager : MonoBehaviour
{
	public static TokenSellManager Instance;

	/// <summary>
	/// Number of tokens to sell, which also sets the pack id and price, since
	/// PurchaseSellToken(500) buys "Sell_500_Token_Pack".
	/// </summary>
	private int tokenNbr = 500;
	private string paypal_Email;
	private string IBAN_ID;
	/// <summary>
	/// 1 selects paypal_Email and 2 selects IBAN_ID. It is set in the save callbacks after the
	/// purchase is requested and read when that purchase succeeds.
	/// </summary>
	private int paymentType = 1;
	private void Awake()
	{
		// Overwrites Instance with the latest instance, with no duplicate check.
		Instance = this;
	}

	void Start()
	{
		GetUserData();
	}

	void GetUserData()
	{
		GetUserDataRequest request = new GetUserDataRequest();
		PlayFabClientAPI.GetUserData(request, OnGetUserDataSuccess, OnGetUserDataFail);
	}
	

	private void OnGetUserDataFail(PlayFabError error)
	{
		Debug.Log(error);
	}

	private void OnGetUserDataSuccess(GetUserDataResult data)
	{
		// A missing key leaves the field as an empty string; only the email is pushed into the id
		// text field on load.
		if(data.Data.ContainsKey("paypal_Email"))
		{
			paypal_Email = data.Data["paypal_Email"].Value;
			MainSceneReferenceManager.Instance.tokenSell_id_txt.text = paypal_Email;
		}else
		{
			paypal_Email = string.Empty;
		}



		if (data.Data.ContainsKey("IBAN_ID"))
		{
			IBAN_ID = data.Data["IBAN_ID"].Value;
		}else
		{
			IBAN_ID = string.Empty;
		}

	}

	#region OnSelectorValueChange
	// describe here every method that will be used for change token nbr select,paypal or bank transfer toggle
	public void OnTokenToSellNbrChange(int newTokenNbr)
	{
		tokenNbr = newTokenNbr;
	}
	public void OnPayPalToggleSelected()
	{
		if (MainSceneReferenceManager.Instance.tokenSell_shop_PaypalToggle.isOn)
		{
			MainSceneReferenceManager.Instance.tokenSell_id_placeHolder.text = "Paypal Email";
			MainSceneReferenceManager.Instance.tokenSell_id_txt.text = paypal_Email;
		}
	}
	public void OnIBANToggleSelected()
	{
		if (MainSceneReferenceManager.Instance.tokenSell_IBANToggle.isOn)
		{
			MainSceneReferenceManager.Instance.tokenSell_id_placeHolder.text = "IBAN ID";
			MainSceneReferenceManager.Instance.tokenSell_id_txt.text = IBAN_ID;
		}
	}
	#endregion

	public void SellToken()
	{
		NotificationManager.Instance.ShowPromp(LocalizationManager.Instance.GetWord("sellTokenPrompt_title"), LocalizationManager.Instance.GetWord("sellTokenPrompt_description"),
		LocalizationManager.Instance.GetWord("sellTokenPrompt_ok"), LocalizationManager.Instance.GetWord("sellTokenPrompt_cancel"),
		delegate ()//ok
		{
			NotificationManager.Instance.HidePrompt();
			string id = MainSceneReferenceManager.Instance.tokenSell_id_txt.text;
			// The balance is checked before the id, so a short balance is reported even when the
			// id is also invalid.
			if (AccountConnectionManager.Instance.playFabUser.userVirtualCurrency["TK"]<tokenNbr)
			{
				NotificationManager.Instance.ShowNotification(LocalizationManager.Instance.GetWord("NoEnoughtToken"));
				return;
			}

			if(MainSceneReferenceManager.Instance.tokenSell_shop_PaypalToggle.isOn)
			{
				if (string.IsNullOrEmpty(id) || !id.Contains("@") || !id.Contains("."))
				{
					NotificationManager.Instance.ShowNotification(LocalizationManager.Instance.GetWord("wrongEmail"));
					return;
				}
			}
			if (MainSceneReferenceManager.Instance.tokenSell_IBANToggle.isOn)
			{
				// The IBAN is only checked by length, so 14 characters are rejected and any 15
				// characters pass.
				if (id.Length<15)
				{
					NotificationManager.Instance.ShowNotification(LocalizationManager.Instance.GetWord("wrongIBAN"));
					return;
				}
			}
			if (MainSceneReferenceManager.Instance.tokenSell_shop_PaypalToggle.isOn)
			{
				//save paypal email
				SetPaypalEmail();
			}
			if (MainSceneReferenceManager.Instance.tokenSell_IBANToggle.isOn)
			{
				//save IBAN ID
				SetIBAN_ID();
			}
		},
		delegate () // cancel
		{
			NotificationManager.Instance.HidePrompt();
		});
	}

	private void SetIBAN_ID()
	{
		UpdateUserDataRequest request = new UpdateUserDataRequest() {
			Permission = UserDataPermission.Private,
			Data = new Dictionary<string, string>() {
			{"IBAN_ID", MainSceneReferenceManager.Instance.tokenSell_id_txt.text}//here we set iban id
		}
		};
		PlayFabClientAPI.UpdateUserData(request, OnSetIBAN_ID_Success, OnSetIBAN_ID_Fail);
		// The overlay is hidden on save failure here, or on purchase failure in
		// PlayFabInventoryManager.
		MainSceneReferenceManager.Instance.LoadingUi.Show(false);
	}

	private void OnSetIBAN_ID_Fail(PlayFabError error)
	{
		Debug.Log(error);
		MainSceneReferenceManager.Instance.LoadingUi.Hide(false);
		NotificationManager.Instance.ShowErrorNotification(LocalizationManager.Instance.GetWord("inLogin_ConnectionProblem"));
	}

	private void OnSetIBAN_ID_Success(UpdateUserDataResult result)
	{
		// The cache is updated so that switching toggles later shows the saved value; the purchase
		// is chained only after a successful save.
		IBAN_ID = MainSceneReferenceManager.Instance.tokenSell_id_txt.text;
		PlayFabInventoryManager.Instance.PurchaseSellToken(tokenNbr);
		paymentType = 2;
	}

	private void SetPaypalEmail()
	{
		UpdateUserDataRequest request = new UpdateUserDataRequest()
		{
			Permission = UserDataPermission.Private,
			Data = new Dictionary<string, string>() {
			{"paypal_Email", MainSceneReferenceManager.Instance.tokenSell_id_txt.text} // here we set paypal email
		}
		};

		PlayFabClientAPI.UpdateUserData(request, OnSetPaypalEmailSuccess, OnSetPaypalEmailFail);
		MainSceneReferenceManager.Instance.LoadingUi.Show(false);
	}

	private void OnSetPaypalEmailFail(PlayFabError error)
	{
		Debug.Log(error);
		MainSceneReferenceManager.Instance.LoadingUi.Hide(false);
		NotificationManager.Instance.ShowErrorNotification(LocalizationManager.Instance.GetWord("inLogin_ConnectionProblem"));
	}

	private void OnSetPaypalEmailSuccess(UpdateUserDataResult result)
	{
		paypal_Email = MainSceneReferenceManager.Instance.tokenSell_id_txt.text;
		PlayFabInventoryManager.Instance.PurchaseSellToken(tokenNbr);
		paymentType = 1;
	}

	public void OnTokenConsumedSuccessfully()
	{
		string paymentName = string.Empty;
		string id = paypal_Email;
		// Any value other than 1 is treated as IBAN.
		if (paymentType == 1)
		{
			paymentName = "Paypal";
			id = paypal_Email;
		}
		else
		{
			paymentName = "IBAN";
			id = IBAN_ID;
		}
		FireBaseManager.Instance.AddUserSellTokenRequest(tokenNbr, paymentName, id);

	}

	public void OpenTransactionHistory()
	{
		MainSceneReferenceManager.Instance.transactionPopup.Show(false);
		// Starts at index 2, so the first two children under the list's parent are kept. Destroy
		// is deferred to the end of the frame, so childCount does not shrink during the loop.
		for (int i = 2; i< MainSceneReferenceManager.Instance.transaction.transform.parent.childCount; i++)
		{
			Destroy(MainSceneReferenceManager.Instance.transaction.transform.parent.GetChild(i).gameObject);
		}
		// Clears old entries before asking FireBaseManager to fetch the transactions again.
		FireBaseManager.Instance.GetUserTransactions();
	}
}
