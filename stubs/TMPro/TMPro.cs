// Stand-in for TMPro (TextMeshPro): the game imports the namespace but uses none of its types at run time.
namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Text { }
}
