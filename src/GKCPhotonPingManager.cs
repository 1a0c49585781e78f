using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the Photon round-trip ping and colours it by range.
/// </summary>
public class GKCPhotonPingManager : MonoBehaviour {

	public Text text_ref;         //text ref for the ping

	//special colors for each range
	public Color goodPing;          
	public Color moyPing;
	public Color badPing;

	[Range(1, 10)]
	public float pingRefreshRate = 1f;       //update after this time

	public int maxBestPing = 100;
	public int moyBestPing = 200;

	void Start()
	{
		StartCoroutine (UpdatePhotonPing());              //ping for photon
	}

	//ping from photon
	public IEnumerator UpdatePhotonPing()
	{
		while (true) 
		{
			int ping = PhotonNetwork.GetPing();
			text_ref.text = ping + " ms";//the ping of the player
			//check ping
			if (ping<maxBestPing) 
			{
				text_ref.color = goodPing;
			}
			else if (ping<moyBestPing) 
			{
				text_ref.color = moyPing;
			} 
			else 
			{
				text_ref.color = badPing;
			}
			// Uses real time, so the refresh ignores timeScale. The 1 to 10 second range is
			// enforced only in the Inspector.
			yield return new WaitForSecondsRealtime(pingRefreshRate);//refresh rate
		}
	}
}
