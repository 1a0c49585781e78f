/*
 * Downloads an image from a URL and shows it in a UI Image. LoadImageFromNet checks the Image and
 * requires the URL to contain "http", then starts the Load coroutine. Load waits for the download,
 * builds a sprite from the texture and enables the Image. isLoading is true while a download runs.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ImageLoader : MonoBehaviour
{
    public static ImageLoader Instance;
    [ConditionalHide(false)]
    public bool isLoading = false;


    private void Awake()
    {
        Instance = this;
    }

    public void LoadImageFromNet(string imgUrl, Image imgComponent)
    {
        if (imgComponent == null)
            return;
        if (imgUrl.Contains("http"))
        {
            Debug.Log("<Color=Yellow> ImgUrl: " + imgUrl + " \nImageComp : " + imgComponent.name + " </Color>");
            StartCoroutine(Load(imgUrl, imgComponent));
        }
        else
        {
            // A URL without "http" hides the Image instead of loading anything.
            imgComponent.enabled = false;
            Debug.Log("<Color=Red>Image Loader : Wrong Url</Color>");
        }

    }

    IEnumerator Load(string imgUrl, Image imgComponent)
    {
        Debug.Log("<Color=Yellow>Image Loader : Start Loading Image...</Color>");
        isLoading = true;
        WWW imageURLWWW = new WWW(imgUrl);
        yield return imageURLWWW;

        // Each read of WWW.texture makes a new texture, so it is read once.
        Texture2D texture = imageURLWWW.texture;
        if (texture != null)
        {
            // The sprite spans the whole texture, with its pivot at the bottom-left corner.
            imgComponent.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            imgComponent.enabled = true;
            Debug.Log("<Color=green>Image Loader :Image Loaded Successfly</Color>");
        }
        else
        {
            Debug.Log("<Color=red>Image Loader Faild : " + imageURLWWW.error + "</Color>");
        }
        imageURLWWW.Dispose();
        isLoading = false;

        // An object named TempImageLoader destroys itself after a single load.
        if(gameObject.name== "TempImageLoader")
        {
            Destroy(gameObject);
        }

        yield return null;
    }
}
