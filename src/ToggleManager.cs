/*
 * Recolors a Text label from the state of the Toggle on its parent object: black when on, white
 * when off.
 */
using UnityEngine;
using UnityEngine.UI;
using PlayFab;
using PlayFab.ClientModels;
using Firebase.Database;

public class ToggleManager : MonoBehaviour
{
	public void UpdateTextColor(Text text)
	{
		Toggle toggle = text.transform.parent.GetComponent<Toggle>();
		Debug.Log("toggle : " + toggle.gameObject.name+"  "+ toggle.isOn);
		if(toggle.isOn)
		{
			text.color = Color.black;
		}else
		{
			text.color = Color.white;
		}
	}
}
