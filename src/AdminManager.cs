/*
 * Shows a list of Firebase payment transactions to admins only. Awake compares the signed-in
 * PlayFab id with adminIdsList and removes the admin button when there is no match.
 * ChangeCurrentState picks a state filter and calls GetTransaction, which asks FireBaseManager for
 * transactions and passes them to OnTransactionArrive. That method rebuilds the rows by cloning a
 * template. Pending rows get approve and cancel buttons that update the record and remove the row
 * once the update returns.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AdminManager : MonoBehaviour
{
    public GameObject transactionObject;
    private FirebaseTransaction.State currentState;
    public GameObject adminBtn;
    private bool isAdmin;

    public List<string> adminIdsList = new List<string>();

    public void Awake()
    {
        // If the list is empty or nothing matches, isAdmin stays false and the button is
        // destroyed.
        foreach (var item in adminIdsList)
        {
            if(item == AccountConnectionManager.Instance.playFabUser.AccountInfo.PlayFabId)
            {
                isAdmin = true;
                break;
            }
        }

        if(!isAdmin)
        {
            Destroy(adminBtn);
        }
    }


    /// <summary>
    /// Maps 0 to pending, 1 to approved and 2 to canceled, with any other value falling back to
    /// pending, then refetches for that state.
    /// </summary>
    public void ChangeCurrentState(int state)
    {
        switch (state)
        {
            case 0:
                currentState = FirebaseTransaction.State.pending;
                break;
            case 1:
                currentState = FirebaseTransaction.State.approved;
                break;
            case 2:
                currentState = FirebaseTransaction.State.canceled;
                break;
            default:
                currentState = FirebaseTransaction.State.pending;
                break;
        }
        GetTransaction();
    }

    public void GetTransaction()
    {
        // Non-admins never fetch, so their list stays empty.
        if (isAdmin)
            FireBaseManager.Instance.GetTransactions(currentState, (data)=>{OnTransactionArrive(data);});
    }

    void OnTransactionArrive(Dictionary<string, Dictionary<string,FirebaseTransaction>> transactions)
    {
        // Keeps the first two children of the template's parent and removes the rows from the
        // previous fetch; Destroy is deferred to the end of the frame, so childCount does not
        // shrink while this loop runs.
        for (int i = 2; i < transactionObject.transform.parent.childCount; ++i)
        {
            Destroy(transactionObject.transform.parent.GetChild(i).gameObject);
        }
        foreach (var userId in transactions.Keys)
        {
            foreach (var innerItem in transactions[userId])
            {
                // Entries whose paymentState string differs from the selected state are skipped,
                // so the returned data may hold other states.
                if(FirebaseTransaction.StateToString(currentState) != innerItem.Value.paymentState)
                    continue;
                
                Debug.Log(innerItem.Value.userName);
                GameObject transactionClone = Instantiate(transactionObject);
                transactionClone.transform.SetParent(transactionObject.transform.parent, false);

                // Expects children 0 to 3 of each row to be Text fields and child 4 to hold the
                // approve and cancel buttons.
                var id = transactionClone.transform.GetChild(0).GetComponent<Text>();
                var type = transactionClone.transform.GetChild(1).GetComponent<Text>();
                var price = transactionClone.transform.GetChild(2).GetComponent<Text>();
                var state = transactionClone.transform.GetChild(3).GetComponent<Text>();
                var approvedBtn = transactionClone.transform.GetChild(4).GetChild(0).GetComponent<Button>();
                var canceledBtn = transactionClone.transform.GetChild(4).GetChild(1).GetComponent<Button>();

                id.text = innerItem.Value.paymentId;
                type.text = innerItem.Value.paymentType;
                price.text = innerItem.Value.price.ToString();
                state.text = innerItem.Value.paymentState;

                if(currentState == FirebaseTransaction.State.pending)
                {
                    // Copied into locals so each listener captures this row's user and transaction
                    // ids.
                    var transactionUserId = userId;
                    var transactionId = innerItem.Key;
                    approvedBtn.onClick.AddListener(()=>
                    { 
                        FireBaseManager.Instance.UpdateTransaction(transactionUserId, transactionId, FirebaseTransaction.StateToString(FirebaseTransaction.State.approved), ()=>
                        {
                            // The row disappears only after the update callback fires.
                            Destroy(transactionClone);
                        });
                    });
                    
                    canceledBtn.onClick.AddListener(()=>
                    { 
                        FireBaseManager.Instance.UpdateTransaction(transactionUserId, transactionId, FirebaseTransaction.StateToString(FirebaseTransaction.State.canceled), ()=>
                        {
                            Destroy(transactionClone);
                        });
                    });
                }
                else
                {
                    // Approved or canceled rows are shown read-only.
                    approvedBtn.interactable = false;
                    canceledBtn.interactable = false;
                }

                // The clone copies the template's active state, so it is switched on after being
                // filled.
                transactionClone.SetActive(true);
            }
        
        }
    }
}
