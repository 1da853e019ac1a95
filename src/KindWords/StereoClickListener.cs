/*
 * Makes the stereo in the room clickable: a click pushes the music controls and hovering shakes
 * it, but only while the room mode is the current mode.
 */
using UnityEngine;

namespace KindWords
{
    public class StereoClickListener : MonoBehaviour
    {
        private void OnMouseDown()
        {
            if (ValidMode())
            {
                GameManager.instance.modes.Push<GameModeMusicControls>();
            }
        }

        /// <summary>
        /// Unity calls this on every frame the mouse is over the collider, so the punch is started
        /// again on each of those frames.
        /// </summary>
        private void OnMouseOver()
        {
            if ( ValidMode() )
            {
                iTween.PunchScale( gameObject, Vector3.one * 0.2f, 1.0f );
            }
        }

        /// <summary>
        /// Once any other mode is pushed on top of the room, the current mode is no longer
        /// GameModeRoom, and the stereo stops reacting.
        /// </summary>
        private bool ValidMode()
        {
            return GameManager.instance.modes.current is GameModeRoom;
        }
    }
}
