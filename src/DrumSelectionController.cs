/*
 * Builds one button per drum style from a prefab and gives the starting style the selected sprite.
 * A click on a different style swaps the two sprites, updates curStyle and raises DrumStyleChosen
 * with the new style.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class DrumSelectionController : MonoBehaviour
{
	public Button drumChoicePrefab;
	public Button backButton;
	public Sprite selectedbuttonSprite;
	public Sprite unSelectedButtonSprite;

	DrumStyle curStyle;
	Dictionary<DrumStyle, Button> buttons = new Dictionary<DrumStyle, Button>();

	public event Action<DrumStyle> DrumStyleChosen;

	public void ShowDrumOptions(IEnumerable<DrumStyle> drumStyles, DrumStyle startStyle)
	{
		curStyle = startStyle;

		foreach(var drumStyle in drumStyles)
		{
			var drumStyleButton = (Button)Instantiate(drumChoicePrefab, transform.position, transform.rotation);
			drumStyleButton.GetComponentInChildren<Text>().text = RecordingScreen.GetDisplayNameForDrumStyle(drumStyle);
			drumStyleButton.transform.SetParent(transform, false);
			drumStyleButton.GetComponent<Image>().sprite = drumStyle == curStyle ? selectedbuttonSprite : unSelectedButtonSprite;
			// Dictionary.Add throws on a repeated style, so each style can be added only once over
			// this controller's lifetime.
			buttons.Add(drumStyle, drumStyleButton);

			// This per-iteration copy lets each click handler keep its own style.
			var thisDrumStyle = drumStyle;
			drumStyleButton.onClick.AddListener(()=> 
			{
				if(thisDrumStyle != curStyle) 
				{
					buttons[curStyle].GetComponent<Image>().sprite = unSelectedButtonSprite;
					drumStyleButton.GetComponent<Image>().sprite = selectedbuttonSprite;
					curStyle = thisDrumStyle;
					if(DrumStyleChosen != null) DrumStyleChosen(curStyle);
				}
			});
		}
		
		// Keeps the back button after the newly added buttons in sibling order.
		backButton.transform.SetAsLastSibling();
	}
}
