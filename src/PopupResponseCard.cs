/*
 * Shows only the background matching the index, skipping empty slots.
 */
using UnityEngine;

public class PopupResponseCard : UIPopup
{
	public GameObject[] Backgrounds;	
	public void Setup(int background)
	{
		for (int i = 0; i < Backgrounds.Length; i++)
		{
			if(Backgrounds[i])
			{
				Backgrounds[i].SetActive(i == background);
			}
		}
	}
}
