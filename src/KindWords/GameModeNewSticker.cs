/*
 * Shows one sticker's details with show and hide animations. SetSticker fills the panel before
 * focus, and OnBack pops the mode.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


namespace KindWords{
	public class GameModeNewSticker : GameModeBase{
		
		public GameObject detailsPanel;
		public TMP_Text detailsObjectName;
		public TMP_Text detailsBlurb;
		public Image stickerImage;
		public Animator animator;
		
		public void SetSticker(string stickerid){
			StickerIndex.StickerMeta meta = GameManager.instance.stickerIndex.Get(stickerid);
			if(meta != null){
				detailsObjectName.text = meta.name;
				detailsBlurb.text = meta.blurb;
				stickerImage.sprite = meta.sprite;
			}else{
				// An unknown id leaves the previous sticker's details in place.
				Debug.LogError("Invalid sticker: " + stickerid);
			}
		}
		
		public override void GainFocus(){
			
			animator.SetTrigger("Show");
			base.GainFocus();
		}
		
		public void OnBack(){
			animator.SetTrigger("Hide");
			gm.modes.Pop();
		}
	}
}
