/*
 * Plays skiing, landing and crash sounds for one PhysicsSkier, driven by repeated calls to Update.
 * While the status lies between STARTANIMATION and RACING, the skiing loop's volume follows speed;
 * the loop stops on takeoff and restarts with a landing sound on touchdown. Outside that range,
 * only a change to CRASHING or FINISHED acts. The sources come from the skier's BaseSetup, so that
 * setup must exist before construction.
 */
using UnityEngine;

namespace SkiRacing
{
    public class SkierAudio
    {
        private AudioSource _skiing;
        private bool m_wasAirborne;

        private AudioSource m_soundLanding;
        private AudioSource m_soundCrash;

        private PhysicsSkier m_skier;
        /// <summary>
        /// Starting from BEFORE_START makes the first call with any later status count as a change.
        /// </summary>
        private Skier.SkierStatus previousStatus = Skier.SkierStatus.BEFORE_START;

        public SkierAudio(PhysicsSkier skier)
        {
            m_skier = skier;

            _skiing = m_skier.BaseSetup.SoundSki.GetComponent<AudioSource>();
            m_soundLanding = m_skier.BaseSetup.SoundLanding.GetComponent<AudioSource>();
            m_soundCrash = m_skier.BaseSetup.SoundCrashing.GetComponent<AudioSource>();
        }

        public void StopSkiSound()
        {
            _skiing.Stop();
        }

        public void Update()
        {
            Skier.SkierStatus status = m_skier.Status;

            // Relies on the enum order of the statuses.
            if (status >= Skier.SkierStatus.STARTANIMATION &&
                status <= Skier.SkierStatus.RACING)
            {
                // Volume reaches full at speed 30; for example, speed 15 gives 0.5.
                float vel = m_skier.GetSpeed() / 30.0f;
                vel = Mathf.Min(vel, 1.0f);

                _skiing.volume = vel;

                bool airborne = m_skier.IsAirborne();

                if (m_wasAirborne != airborne)
                {
                    if (airborne)
                    {
                        _skiing.Stop();
                    }
                    else
                    {
                        // Restarts the loop at a random offset of up to 1 s.
                        _skiing.time = Random.Range(0.0f, 1.0f);
                        _skiing.Play();
                        m_soundLanding.Play();
                    }
                }
                else
                {
                    bool skiingPlaying = !airborne;
                    if (skiingPlaying && !_skiing.isPlaying)
                    {
                        _skiing.time = Random.Range(0.0f, 1.0f);
                        _skiing.Play();
                    }
                }

                m_wasAirborne = airborne;
            }
            else if (previousStatus != status)
            {
                switch (status)
                {
                    case Skier.SkierStatus.CRASHING:
                        StopSkiSound();
                        // The crash sound plays only when PhysicsSkier stored an impact speed,
                        // which it does for the ground-contact and forward-ray crashes and clears
                        // on reset.
                        if (m_skier.ImpactSpeed > 0)
                        {
                            m_soundCrash.Play();
                        }
                        break;
                    case Skier.SkierStatus.FINISHED:
                        StopSkiSound();
                        break;
                }
            }

            previousStatus = status;
        }
    }
}
