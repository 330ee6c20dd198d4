using UnityEngine;

/// <summary>
/// Simple behavior that can be used to manually "Tick" the simulation of a particle system
/// Unity does not advance the particles when a Game is paused, but the manual tick allows 
/// us to keep the particles moving and properly updating through the tick method.
/// </summary>
public class ManualParticleTick : MonoBehaviour
{
    public ParticleSystem ParticleSystemToTick;
    public bool TickWhilePaused = true;

    private void Update()
    {
        if (TickWhilePaused && ParticleSystemToTick != null)
        {
            // Unscaled delta keeps particles moving while timeScale is 0. This runs alongside the
            // normal simulation whenever the flag is set.
            ParticleSystemToTick.Simulate(Time.unscaledDeltaTime, false, false);
        }
    }
}
