// Stand-in for the virtual-camera package: the brain makes the highest-priority camera live and times blends between them.
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        GameObject VirtualCameraGameObject { get; }
    }

    public class CinemachineVirtualCamera : MonoBehaviour, ICinemachineCamera
    {
        internal static readonly List<CinemachineVirtualCamera> all = new List<CinemachineVirtualCamera>();
        static int stamps;
        internal int stamp;

        public int Priority = 10;
        public GameObject VirtualCameraGameObject => this == null ? null : gameObject;

        public void MoveToTopOfPrioritySubqueue() => stamp = ++stamps;

        void Awake() { if (!all.Contains(this)) all.Add(this); }
        void OnEnable() { Awake(); stamp = ++stamps; }
        void OnDestroy() => all.Remove(this);
    }

    [System.Serializable]
    public struct CinemachineBlendDefinition
    {
        public float m_Time;
        public CinemachineBlendDefinition(float time) { m_Time = time; }
    }

    public class CinemachineBlend
    {
        public ICinemachineCamera CamA, CamB;
        public float Duration, TimeInBlend;
    }

    public class CinemachineBrain : MonoBehaviour
    {
        public CinemachineBlendDefinition m_DefaultBlend = new CinemachineBlendDefinition(2f);
        CinemachineVirtualCamera live;

        public ICinemachineCamera ActiveVirtualCamera => live == null ? null : live;
        public CinemachineBlend ActiveBlend { get; private set; }

        void LateUpdate()
        {
            if (ActiveBlend != null && (ActiveBlend.TimeInBlend += Time.deltaTime) >= ActiveBlend.Duration) ActiveBlend = null;
            CinemachineVirtualCamera best = null;
            foreach (var c in CinemachineVirtualCamera.all)
                if (c != null && c.isActiveAndEnabled && (best == null || c.Priority > best.Priority || c.Priority == best.Priority && c.stamp > best.stamp))
                    best = c;
            if (best != live)
            {
                ActiveBlend = live != null && best != null && m_DefaultBlend.m_Time > 0f
                    ? new CinemachineBlend { CamA = live, CamB = best, Duration = m_DefaultBlend.m_Time } : null;
                live = best;
            }
            // The brain jumps straight to the live camera's pose even while a blend runs, unlike
            // the real brain, which moves between the two cameras over the blend time.
            if (live != null) { transform.position = live.transform.position; transform.rotation = live.transform.rotation; }
        }
    }
}
