/*
 * Holds inspector references for a label, blurb, toggle and sticker image.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


namespace KindWords{
	public class DecorationButton : MonoBehaviour{
	  public Text checkboxLabel;
	  public TMP_Text blurb;
	  public Toggle toggle;
	  public Image sticker;
	}
}
