/*
 * Holds inspector-assigned references to the login and sign-up fields, buttons, error text and the
 * loading and update panels. Each Awake overwrites the static Instance, so other scripts reach
 * these objects through the most recently woken instance.
 */
using DoozyUI;
using UnityEngine;
using UnityEngine.UI;

public class LoginReferenceManager : MonoBehaviour
{
    public static LoginReferenceManager Instance;

    [Header("Normal Account UI")]
    public Button LoginBtn;
    public Button SignUpBtn;
    public InputField userNameLoginInputField;
    public InputField passwordLoginInputField;
    public InputField userNameSignUpInputField;
    public InputField passwordSignUpInputField;
    public InputField passwordConfirmationSignUpInputField;
    public InputField emailInputField;

    public Text errorMsg;

    public UIElement loadingPanel;
    public UIElement gameNeedUpdatePanel;
    

    void Awake()
    {
        Instance = this;
    }
}
