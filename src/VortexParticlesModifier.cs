/*
 * Each frame, after regular updates, replaces the velocity of every live particle with
 * Utils.direction from its position to a vortex center, scaled by mVortexStrength. The particle
 * buffer is created lazily and grown to maxParticles before each read.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class VortexParticlesModifier : MonoBehaviour
{
    public Vector3 mVortexCenterOffset;
    public float mVortexStrength = 1.0f;

    private ParticleSystem mParticleSystem;
    private ParticleSystem.Particle[] mParticles;

    private void LateUpdate()
    {
        initialize();

		int count = mParticleSystem.GetParticles(mParticles);

        Vector3 vortexCenter = mVortexCenterOffset;

        // World-space particles need the center moved by this object's position; local-space
        // positions already use the transform.
        if(mParticleSystem.simulationSpace == ParticleSystemSimulationSpace.World)
        {
            vortexCenter = vortexCenter + transform.position;
        }
		
		for(int i = 0;i < count;++i)
		{
			ParticleSystem.Particle p = mParticles[i];
            mParticles[i].velocity = Utils.direction(p.position, vortexCenter) * mVortexStrength;
        }

        mParticleSystem.SetParticles(mParticles, count);
    }

    private void initialize()
    {
        if(mParticleSystem == null)
        {
            mParticleSystem = GetComponent<ParticleSystem>();
        }

        // The buffer grows when maxParticles rises, so GetParticles can return every live
        // particle.
        if(mParticles == null || mParticles.Length < mParticleSystem.maxParticles)
        {
			mParticles = new ParticleSystem.Particle[mParticleSystem.maxParticles];
        }
    }

}
