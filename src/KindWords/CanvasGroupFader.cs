/*
 * Fades Unity CanvasGroups in and out with coroutines started on gm. The fadingIn and fadingOut
 * lists record which direction owns each group: In and Out put a group in one list and take it out
 * of the other. Each running routine rechecks its list every frame and stops touching the group
 * once it has been taken, so the most recent call wins.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace KindWords
{
    public class CanvasGroupFader : ModuleBase
    {
        public float fadeInTime = 0.2f;
        public float fadeOutTime = 0.1f;

        public List<CanvasGroup> fadingIn = new List<CanvasGroup>();
        public List<CanvasGroup> fadingOut = new List<CanvasGroup>();

        /// <summary>
        /// Applies the faded-out state at once, without touching either list.
        /// </summary>
        public void Hide(CanvasGroup cg)
        {
            cg.alpha = 0f;
            cg.interactable = false;
            cg.blocksRaycasts = false;
        }

        public void In(CanvasGroup cg, float delay = 0f)
        {
            if (!fadingIn.Contains(cg))
            {
                fadingIn.Add(cg);
            }
            if (fadingOut.Contains(cg))
            {
                fadingOut.Remove(cg);
            }
            // The routine runs on gm rather than on this component.
            this.gm.StartCoroutine(this.FadeInGroupRoutine(cg, delay));
        }

        /// <summary>
        /// The group becomes interactive right after the delay, before it is visible, unless an Out
        /// has taken it during the delay. With fadeInTime 0.2 the alpha climbs about 5 per second,
        /// so roughly 0.2 seconds from 0 to 1.
        /// </summary>
        IEnumerator FadeInGroupRoutine(CanvasGroup cg, float delay = 0f)
        {
            yield return new WaitForSeconds(delay);
            // An Out during the delay has removed the group, so nothing is shown.
            if (!fadingIn.Contains(cg))
                yield break;

            cg.gameObject.SetActive(true);
            cg.interactable = true;
            cg.blocksRaycasts = true;

            while (cg.alpha < 1f && fadingIn.Contains(cg))
            {
                cg.alpha += Time.deltaTime * (1f / this.fadeInTime);
                yield return new WaitForEndOfFrame();
            }
            // If an Out took over mid-fade, its routine owns the final alpha, so this one leaves
            // it alone.
            if (fadingIn.Contains(cg))
            {
                cg.alpha = 1f;
                fadingIn.Remove(cg);
            }
        }

        public void Out(CanvasGroup cg, float delay = 0f)
        {
            if (!fadingOut.Contains(cg))
            {
                fadingOut.Add(cg);
            }
            if (fadingIn.Contains(cg))
            {
                fadingIn.Remove(cg);
            }
            this.gm.StartCoroutine(this.FadeOutGroupRoutine(cg, delay));
        }

        IEnumerator FadeOutGroupRoutine(CanvasGroup cg, float delay = 0f)
        {
            yield return new WaitForSeconds(delay);
            // With fadeOutTime 0.1 the alpha falls about 10 per second, so it takes roughly 0.1
            // seconds from 1 to 0. The group stays interactive until the end.
            while (cg.alpha > 0f && fadingOut.Contains(cg))
            {
                cg.alpha -= Time.deltaTime * (1f / this.fadeOutTime);
                yield return null;
            }
            // The group stays in fadingOut after finishing; only In removes it.
            if (fadingOut.Contains(cg))
            {
                cg.alpha = 0f;
                cg.interactable = false;
                cg.blocksRaycasts = false;
            }
        }
    }
}
