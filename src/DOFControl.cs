/*
 * Blurs the view with a depth-of-field post-processing layer while a Cinemachine camera blend
 * runs. Update watches ActiveBlend, and when a blend starts it compares the from and to cameras
 * with transitionPairs. ExecuteBlur tweens the focal length up to maxFocalLength with iTween. On
 * completion, OnBlurred holds the blur and then tweens back to minFocalLength. SetBlur applies
 * every tweened value. When the blend ends, the layer is switched off and isOn is cleared.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Cinemachine;

public class DOFControl : MonoBehaviour
{
    public float minFocalLength = 0.1f;
    public float maxFocalLength = 12f;
    private bool isOn = false;

    public PostProcessVolume postProcProf;
    public CinemachineBrain cameraControls;

    public float easeInDuration = 2f;
    private float stayBlurredDuration = 2f;
    public float secondsRemainingInTransitionAtWhichToStartEaseOut = 2f;
    public float easeOutDuration = 2f;

    public iTween.EaseType easeToBlur = iTween.EaseType.easeInExpo;
    public iTween.EaseType easeOutOfBlur = iTween.EaseType.easeOutExpo;

    public bool useListAsExceptions = true;
    public TransitionPair[] transitionPairs;
    TransitionPair currentPair;
    DepthOfField dofLayer;

    // Start is called before the first frame update
    void Start()
    {
        // The profile must hold a DepthOfField layer.
        postProcProf.profile.TryGetSettings(out dofLayer);
        dofLayer.focalLength.value = minFocalLength;
    }
    void ExecuteBlur()
    {
        // The layer is enabled only if the graphics settings allow depth of field, but the tweens
        // run either way.
        dofLayer.enabled.value = GameManager.instance.settings.graphics.dof;
        // The ease-out starts when the lead remains of the blend. Example: a 5 second blend with
        // a 2 second ease-in and a 2 second lead stays blurred for 1 second. Blends shorter than
        // the ease-in and the lead get no hold.
        stayBlurredDuration = Mathf.Max(0f, cameraControls.ActiveBlend.Duration - easeInDuration - secondsRemainingInTransitionAtWhichToStartEaseOut);
        iTween.ValueTo(gameObject, iTween.Hash(
            "from", dofLayer.focalLength.value,
            "to", maxFocalLength,
            "onupdate", "SetBlur",
            "easetype", easeToBlur,
            "time", easeInDuration,
            "oncompletetarget", gameObject,
            "oncomplete", "OnBlurred"));

    }
    public void OnBlurred()
    {
        // The delay holds full blur for stayBlurredDuration before the ease-out begins.
        iTween.ValueTo(gameObject, iTween.Hash(
            "delay", stayBlurredDuration,
            "from", dofLayer.focalLength.value,
            "to", minFocalLength,
            "onupdate", "SetBlur",
            "easetype", easeOutOfBlur,
            "time", easeOutDuration));
    }
    public void SetBlur(float newValue)
    {
        dofLayer.focalLength.value = newValue;
    }
    public void Update()
    {
        if (isOn)
        {
            // isOn makes the pair check run once per blend, because it resets only on a frame with
            // no active blend.
            if (cameraControls.ActiveBlend == null)
            {
                dofLayer.enabled.value = false;
                isOn = false;
            }
        }
        else if (cameraControls.ActiveBlend != null)
        {
            isOn = true;
            bool contains = false;
            foreach (TransitionPair pair in transitionPairs)
            {
                if (pair.fromCam.VirtualCameraGameObject == cameraControls.ActiveBlend.CamA.VirtualCameraGameObject
                    && pair.toCam.VirtualCameraGameObject == cameraControls.ActiveBlend.CamB.VirtualCameraGameObject)
                {
                    contains = true;
                    break;
                }
            }
            // With useListAsExceptions true, listed pairs skip the blur and all others blur. With
            // it false, only listed pairs blur.
            if ((contains && !useListAsExceptions) || (!contains && useListAsExceptions))
            {
                ExecuteBlur();
            }
        }
    }
    [System.Serializable]
    public class TransitionPair
    {
        public CinemachineVirtualCamera fromCam;
        public CinemachineVirtualCamera toCam;
    }
}
