/*
 * Fetches the token store from PlayFab, creates one button per store item and registers each item
 * with Unity IAP as a consumable before initializing purchasing with this object as listener. A
 * button click starts a purchase through the controller received in OnInitialized. ProcessPurchase
 * parses the Google receipt, sends it to PlayFab for validation and leaves the purchase pending;
 * only a successful validation confirms it and refreshes the inventory. The JSON classes unwrap
 * the receipt's nested JSON strings.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine.UI;
using UnityEngine.Events;
using DoozyUI;

public class ShopManager : MonoBehaviour, IStoreListener
{
    public GameObject tokenPackParent;
    public GameObject smallTokenPack_btn;
    public GameObject mediumTokenPack_btn;
    public GameObject bigTokenPack_btn;

    /// <summary>
    /// Null until OnInitialized.
    /// </summary>
    IStoreController controller;

    //Start with a Catalog Request
    public void Start()
    {
        GetStoreItemsRequest();
    }

    #region Catalog Request
    private void GetStoreItemsRequest()
    {
        // Asks for catalog version 1 and the Tokens_store store.
        var request = new GetStoreItemsRequest { CatalogVersion = "1", StoreId = "Tokens_store" };
        PlayFabClientAPI.GetStoreItems(request, OnGetStoreItemsRequestSuccess, OnGetStoreItemsRequestFail);
    }

    private void OnGetStoreItemsRequestSuccess(GetStoreItemsResult obj)
    {
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        Debug.Log(obj.MarketingData.DisplayName);

        for (int i=0; i < obj.Store.Count; i++)
        {
            GameObject go;

            // The button prefab is picked by substring in the item id, with "big" checked before
            // "medium"; any other id gets the small pack.
            if (obj.Store[i].ItemId.Contains("big"))
            {
                go = Instantiate(bigTokenPack_btn);
            }
            else if (obj.Store[i].ItemId.Contains("medium"))
            {
                go = Instantiate(mediumTokenPack_btn);
            }
            else
            {
                go = Instantiate(smallTokenPack_btn);
            }

            go.transform.SetParent(tokenPackParent.transform, false);

            // Relies on the prefab layout: the name text is at child 0/0/0 and the price text at
            // child 0/0/2.
            Text nameText = go.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>();
            Text priceText = go.transform.GetChild(0).GetChild(0).GetChild(2).GetComponent<Text>();

            // Ids without "small" get the plural word.
            if (!obj.Store[i].ItemId.Contains("small"))
                nameText.text = obj.Store[i].CustomData + " " + LocalizationManager.Instance.GetWord("Tokens");
            else
                nameText.text = obj.Store[i].CustomData + " " + LocalizationManager.Instance.GetWord("token");

            // The RM price is in cents, so 199 is shown as "1.99 $".
            priceText.text = (float.Parse(obj.Store[i].VirtualCurrencyPrices["RM"].ToString()) / 100.0f) + " $";

            UIButton uiButton = go.transform.GetChild(0).GetComponent<UIButton>();

            // Copied to a local so each listener captures its own id; a lambda capturing i would
            // read the loop's final value.
            string productId = obj.Store[i].ItemId;

            uiButton.OnClick.AddListener(() => {Purchase_Token(productId); });

            builder.AddProduct(obj.Store[i].ItemId, ProductType.Consumable);
        }


        // Initialization begins only after all products are added; controller stays null until
        // OnInitialized, and a purchase before that is refused.
        UnityPurchasing.Initialize(this, builder);
    }

    private void OnGetStoreItemsRequestFail(PlayFabError obj)
    {
        Debug.Log(obj.Error);
    }
    #endregion

    #region Purchase Item

    public void Purchase_Token(string productId)
    {
        Debug.Log(productId);
        // Before the store is initialized, or when it failed to, there is no controller to buy with.
        if (controller == null)
        {
            NotificationManager.Instance.ShowErrorNotification(LocalizationManager.Instance.GetWord("inLogin_ConnectionProblem"));
            return;
        }
        controller.InitiatePurchase(productId);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        this.controller = controller;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));

        // A duplicate transaction is confirmed so it no longer stays pending.
        if (failureReason == PurchaseFailureReason.DuplicateTransaction)
        {
            controller.ConfirmPendingPurchase(product);
        }
    }

    //Google purchases are validated here through PlayFab
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        if (e.purchasedProduct == null)
        {
            Debug.LogWarning("Attempted to process purchasewith unknown product. Ignoring");
            // Returning Complete drops a purchase that has no product or receipt, without
            // validating it.
            return PurchaseProcessingResult.Complete;
        }
        if (string.IsNullOrEmpty(e.purchasedProduct.receipt))
        {
            Debug.LogWarning("Attempted to process purchase with no receipt: ignoring");
            return PurchaseProcessingResult.Complete;
        }

        Debug.Log("Processing transaction: " + e.purchasedProduct.transactionID);

        var googleReceipt = GooglePurchase.FromJson(e.purchasedProduct.receipt);
        var validateRequest = new ValidateGooglePlayPurchaseRequest
        {
            // Pass in currency code in ISO format
            CurrencyCode = e.purchasedProduct.metadata.isoCurrencyCode,
            // Convert and set Purchase price
            PurchasePrice = (uint)(e.purchasedProduct.metadata.localizedPrice * 100),
            // Pass in the receipt
            ReceiptJson = googleReceipt.PayloadData.json,
            // Pass in the signature
            Signature = googleReceipt.PayloadData.signature
        };

        // Validation is asynchronous. The purchase is confirmed only in the success callback, so a
        // failed validation leaves it pending.
        PlayFabClientAPI.ValidateGooglePlayPurchase(validateRequest, (result) => {
            Debug.Log("Validation successful!");
            controller.ConfirmPendingPurchase(e.purchasedProduct);
            PlayFabInventoryManager.Instance.GetOrRefreshUserInventory();

               }, (error) => {
                   Debug.Log("Validation failed: " + error.GenerateErrorReport());
               });


        return PurchaseProcessingResult.Pending;
    }

    public void FinishTransaction(ProductDefinition product, string transactionId)
    {
        Debug.Log("Transaction Finished successful!");
        PlayFabInventoryManager.Instance.GetOrRefreshUserInventory();
    }
    #endregion
}

#region Google Json Functionality
//This json data is included in the receipt string 
public class JsonData
{
    public string orderId;
    public string packageName;
    public string productId;
    public long purchaseTime;
    public int purchaseState;
    public string purchaseToken;
}

[Serializable]
public class PayloadData
{
    public JsonData JsonData;
    //this is the signature of the transaction
    public string signature;
    //this is the data that gets validated
    public string json;

    /// <summary>
    /// Parses in two stages: the outer payload first, then the json string inside it into JsonData.
    /// </summary>
    public static PayloadData FromJson(string json)
    {
        var payload = JsonUtility.FromJson<PayloadData>(json);

        payload.JsonData = JsonUtility.FromJson<JsonData>(payload.json);
        return payload;
    }
}

/// <summary>
/// This is your GooglePlayReceipt which contains the JSON
/// And the signature to compare after validation on the server
/// </summary>
[Serializable]
public class GooglePurchase
{
    public PayloadData PayloadData;

    public string Store;
    public string TransactionID;
    public string Payload;

    /// <summary>
    /// The receipt nests JSON inside strings: its Payload string becomes PayloadData, whose json
    /// string becomes JsonData.
    /// </summary>
    public static GooglePurchase FromJson(string json)
    {
        var purchase = JsonUtility.FromJson<GooglePurchase>(json);
        // global:: names the type explicitly, since a field with the same name is in scope.
        purchase.PayloadData = global::PayloadData.FromJson(purchase.Payload);
        
        return purchase;
    }
}
#endregion
