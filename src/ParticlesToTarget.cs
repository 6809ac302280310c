/*
 * Each frame, it steers every particle farther than 0.1 from Target toward it. It does this by
 * blending 10% of the current velocity toward a speed-2 heading at the target, then writes the
 * particles back.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticlesToTarget : MonoBehaviour
{
    public Transform Target;
    Vector3 AdiaPosition;

    ParticleSystem system;
    static ParticleSystem.Particle[] particles = new ParticleSystem.Particle[1000];

    void Start()
    {
        AdiaPosition = new Vector3(6.5f, 0, 0);
    }

    // Update is called once per frame
    void Update()
    {

        if (system == null)    system = GetComponent<ParticleSystem>();

        // Resized to the live particle count each frame, so GetParticles fills every slot.
        particles = new ParticleSystem.Particle[system.particleCount];
        
        int num = system.GetParticles(particles);
        for (int i = 0; i < num; ++i)
        {
          
            ParticleSystem.Particle particle = particles[i];
            float distToTarget = Vector3.Distance(Target.position, particle.position);
            if (distToTarget > 0.1f)
            {
                particle.velocity = Vector3.Lerp(particle.velocity, (Target.position - particle.position).normalized * 2, 0.1f);
                particles[i] = particle;
            }
        }

        system.SetParticles(particles, num);
    }
}
