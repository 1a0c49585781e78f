/*
 * Shows timed notifications and a two-button prompt through one shared set of UI objects. Each new
 * notification replaces the text, colour and auto-hide delay of the previous one. Each prompt
 * replaces the button actions of the previous one.
 */
using DoozyUI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class NotificationManager : MonoBehaviour
{
    public static NotificationManager Instance;

    [Header("notification")]
    public UIElement notificationUi;
    public Text notificationText;

    [Header("Prompt")]
    public UIElement PromptUi;
    public Text PromptTitle_Text;
    public Text PromptDescription_Text;
    public Text PromptOk_Text;
    public Text PromptCancel_Text;
    public UIButton PromptOk_Btn;
    public UIButton PromptCancel_Btn;

    public float notificationDelayTime = 3f;

    void Awake()
    {
        Instance = this;
    }

    public void ShowNotification(string msg)
    {
        // Defaults to black text hidden after 3 seconds; errors use red and notificationDelayTime
        // instead.
        ShowNotification(msg, Color.black, 3f);
    }

    public void ShowNotification(string msg, Color msgColor, float autoHideDelay = 3f)
    {
        notificationUi.Show(false);
        notificationText.text =  msg ;
        notificationText.color = msgColor;
        notificationUi.autoHideDelay = autoHideDelay;
    }

    public void ShowErrorNotification(string msg)
    {
        ShowNotification(msg, Color.red, notificationDelayTime);
    }

    private void HideNotification()
    {
        notificationUi.Hide(false);
    }


    //Show a Prompt with the option of doing something OnOkClick and an Other Action OnCancelClick;
    public void ShowPromp(string title, string description, string okText, string cancelText, UnityAction OnOkClicked, UnityAction OnCancelClicked)
    {
        Soundy.Instance.PlaySound("Pop");
        PromptUi.Show(false);

        PromptTitle_Text.text = title;
        PromptDescription_Text.text = description;
        PromptOk_Text.text = okText;
        PromptCancel_Text.text = cancelText;
        // Clearing first keeps the actions of an earlier prompt from running along with this
        // one's.
        PromptOk_Btn.OnClick.RemoveAllListeners();
        // The listeners run the caller's action and play a sound but do not hide the prompt;
        // HidePrompt does that.
        PromptOk_Btn.OnClick.AddListener(() => { OnOkClicked.Invoke(); Soundy.Instance.PlaySound("Accept"); });

        PromptCancel_Btn.OnClick.RemoveAllListeners();
        PromptCancel_Btn.OnClick.AddListener(() => { OnCancelClicked.Invoke(); Soundy.Instance.PlaySound("Refuse"); });
    }

    public void HidePrompt()
    {
        PromptUi.Hide(false);
    }
}
