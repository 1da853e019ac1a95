/*
 * Update keeps a collider under the cursor. Unity calls OnParticleTrigger when this system's
 * trigger module reports events. On the frame the left button goes down, away from UI, it kills
 * one particle inside that collider and reports an airplane click.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Lets the mouse collider click particles
/// </summary>

public class MouseParticleInteractor : MonoBehaviour
{
    private List<ParticleSystem.Particle> enter = new List<ParticleSystem.Particle>();
    private List<ParticleSystem.Particle> exit = new List<ParticleSystem.Particle>();
    private List<ParticleSystem.Particle> inside = new List<ParticleSystem.Particle>();
    public List<ParticleCollisionEvent> collisionEvents; 
     ParticleSystem ps;

    public Transform mouseCollider;

    void OnEnable()
    {
        ps = GetComponent<ParticleSystem>();
    }

    void Update()
    {
        Vector3 mousePosition = Input.mousePosition;
        mousePosition.z = 10.0f; //must set z coord to distance from the camera you want collider to be at
        // ScreenToWorldPoint treats z as the distance in front of the camera, so the collider
        // stays on a plane 10 units away.
        mouseCollider.position = GameManager.instance.cam.unityCam.ScreenToWorldPoint(mousePosition);
    }

    void OnParticleTrigger()
    {
        int numInsideParticles = ps.GetTriggerParticles(ParticleSystemTriggerEventType.Inside, inside);
        bool didClick = false;

        if (Input.GetMouseButtonDown(0))
        {
            if (!EventSystem.current.IsPointerOverGameObject())
            {
                for (int i = 0; i < numInsideParticles; i++)
                {
                    ParticleSystem.Particle p = inside[i];
                    // didClick limits each press to one particle and one OnAirplaneClicked call,
                    // however many particles overlap the collider.
                    if (!didClick)
                    {
                        p.remainingLifetime = 0;
                        GameManager.instance.airplanes.OnAirplaneClicked();
                        didClick = true;
                        // Particle is a struct. The edited copy must go back into the list, and
                        // the list back to the system through SetTriggerParticles, before the zero
                        // lifetime takes effect.
                        inside[i] = p;
                    }
                }
            }
        }

        //Now set particle data
        ps.SetTriggerParticles(ParticleSystemTriggerEventType.Inside, inside);
    }
}
