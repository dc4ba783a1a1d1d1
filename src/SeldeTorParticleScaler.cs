/*
 * Rescales the particle effects under this object to follow its local scale, once per frame. Setup
 * runs once and caches the legacy and Shuriken renderers, plus each child ParticleSystem's start
 * size and start speed. UpdateParticles then copies localScale into each renderer material's
 * _Scaling vector. It also multiplies the cached start values by the larger of the x and y scale.
 * It calls Setup itself, so other scripts can call it before Awake has run.
 */
using UnityEngine;

public class SeldeTorParticleScaler : MonoBehaviour
{
    public bool scaleLegacyParticles = true;
    public bool scaleShurikenParticles = true;
    public bool scaleStartSize = true;
    public bool scaleStartSpeed = true;
    private ParticleRenderer[] particles1;
    private ParticleSystemRenderer[] particles2;
    private ParticleSystem[] particles3;
    /// <summary>
    /// Unscaled start values captured in Setup, indexed in step with particles3, so each frame
    /// scales from the original values instead of compounding the previous frame's result.
    /// </summary>
    private float[] startSizes;
    private float[] startSpeeds;
    /// <summary>
    /// Makes Setup run its body only once; every later call returns at once.
    /// </summary>
    private bool setup;
    private float initialScale;
    private SeldeTorExplosion explosion;

    // Use this for initialization
    private void Awake()
    {
        Setup();
    }

    private void Setup()
    {
        if (setup == false)
        {
            setup = true;

            particles1 = GetComponentsInChildren<ParticleRenderer>();
            particles2 = GetComponentsInChildren<ParticleSystemRenderer>();
            particles3 = GetComponentsInChildren<ParticleSystem>();
            if (particles3 != null)
            {
                startSizes = new float[particles3.Length];
                startSpeeds = new float[particles3.Length];
                for (int i = 0; i < particles3.Length; ++i)
                {
                    ParticleSystem p = particles3[i];
                    if (p != null)
                    {
                        startSizes[i] = p.startSize;
                        startSpeeds[i] = p.startSpeed;
                    }
                }
            }

            explosion = NGUITools.FindInParents<SeldeTorExplosion>(gameObject);
        }
    }

    // Update is called once per frame
    private void Update()
    {
        UpdateParticles();
    }

    public void UpdateParticles()
    {
        Setup();

        if (scaleLegacyParticles == true && particles1 != null)
        {
            foreach (ParticleRenderer p in particles1)
            {
                if (p != null)
                {
                    // Passes all three axes of the local scale to the material's shader unchanged.
                    p.material.SetVector("_Scaling", transform.localScale);
                }
            }
        }

        if (scaleShurikenParticles == true && particles2 != null)
        {
            foreach (ParticleSystemRenderer p in particles2)
            {
                if (p != null)
                {
                    p.material.SetVector("_Scaling", transform.localScale);
                }
            }
        }

        if (scaleStartSize == true || scaleStartSpeed == true)
        {
            if (particles3 != null)
            {
                // One factor is taken from x and y, and z is ignored: a cached start size of 2
                // with localScale (3, 1, 1) gives m = 3 and a start size of 6.
                float m = Mathf.Max(transform.localScale.x, transform.localScale.y);
                for (int i = 0; i < particles3.Length; ++i)
                {
                    ParticleSystem p = particles3[i];
                    if (p != null)
                    {
                        if (scaleStartSize == true)
                        {
                            float size = startSizes[i] * m;
                            p.startSize = size;
                            // Particles already alive keep the size they were emitted with, so
                            // they are read, set to the new size and written back. Any
                            // per-particle size differences become one value.
                            int count = p.particleCount;
                            if (count > 0)
                            {
                                ParticleSystem.Particle[] ps = new ParticleSystem.Particle[count];
                                // GetParticles returns how many particles it copied, and that
                                // count bounds both the loop and SetParticles.
                                count = p.GetParticles(ps);
                                for (int j = 0; j < count; ++j)
                                {
                                    ps[j].size = size;
                                }
                                p.SetParticles(ps, count);
                            }
                        }
                        if (scaleStartSpeed == true)
                        {
                            // Start speed only takes effect for particles emitted after this
                            // change.
                            p.startSpeed = startSpeeds[i] * m;
                        }
                    }
                }
            }
        }
    }
}
