/*
 * Edits three volume levels, ambience, music and master, held as SoundGroupPair entries in the
 * user config's SoundVolumes list. On enable, each slider starts from its stored pair, or 1 when
 * none exists. Moving a slider updates or adds the matching pair and applies the level at once:
 * master through AudioListener.volume and the groups through SoundManager. The Default button
 * copies levels from the config returned by ConfigApp.Get. Pairs are matched by Id: the SoundGroup
 * enum name for ambience and music, and the literal "VOLUME" for master.
 */
using System;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Persistence;
using UnityEngine;

namespace Client.Screens
{
    public class SoundOptions : State
    {
        public Button ButtonDefault;
        public Slider SliderAmbience;
        public Slider SliderMusic;
        public Slider SliderVolume;
        private SoundManager soundManager;
        private XmlUserConfig userConfig;
        /// <summary>
        /// These predicates are built on first use and then reused by every later Find call. Being
        /// static, they are shared across all instances.
        /// </summary>
        private static Predicate<SoundGroupPair> ambienceMatch;
        private static Predicate<SoundGroupPair> musicMatch;
        private static Predicate<SoundGroupPair> volumeMatch;
        private static Predicate<SoundGroupPair> defaultAmbienceMatch;
        private static Predicate<SoundGroupPair> defaultMusicMatch;
        private static Predicate<SoundGroupPair> defaultVolumeMatch;

        public SoundOptions()
        {
        }

        public override void OnEnable2()
        {
            this.SetGui(GuiReader.LoadGui("StateMenuOptionsSound"));
            this.userConfig = State.GetState<UserConfigState>().Config();
            this.soundManager = State.GetState<SoundManager>();
            // A missing pair gives full level 1, so an empty SoundVolumes list sets all three
            // sliders to 1.
            SoundGroupPair pair = this.userConfig.SoundVolumes.Find((ambienceMatch != null) ? ambienceMatch : (ambienceMatch = SoundOptions.IsAmbience));
            this.SliderAmbience.Value = (pair == null) ? 1f : pair.Value;
            pair = this.userConfig.SoundVolumes.Find((musicMatch != null) ? musicMatch : (musicMatch = SoundOptions.IsMusic));
            this.SliderMusic.Value = (pair == null) ? 1f : pair.Value;
            pair = this.userConfig.SoundVolumes.Find((volumeMatch != null) ? volumeMatch : (volumeMatch = SoundOptions.IsVolume));
            this.SliderVolume.Value = (pair == null) ? 1f : pair.Value;
            this.SliderAmbience.ValueChanged = this.OnSliderChanged;
            this.SliderMusic.ValueChanged = this.OnSliderChanged;
            this.SliderVolume.ValueChanged = this.OnSliderChanged;
            this.ButtonDefault.OnClick = this.OnDefaultClicked;
        }

        /// <summary>
        /// Only the slider values are set here, and the defaults list is only read. Whether the
        /// user config and live volumes follow depends on the sliders raising ValueChanged when
        /// Value is set.
        /// </summary>
        private void ResetToDefaults()
        {
            XmlUserConfig defaults = ConfigApp.Get<XmlUserConfig>();
            SoundGroupPair pair = defaults.SoundVolumes.Find((defaultAmbienceMatch != null) ? defaultAmbienceMatch : (defaultAmbienceMatch = SoundOptions.IsDefaultAmbience));
            this.SliderAmbience.Value = (pair == null) ? 1f : pair.Value;
            pair = defaults.SoundVolumes.Find((defaultMusicMatch != null) ? defaultMusicMatch : (defaultMusicMatch = SoundOptions.IsDefaultMusic));
            this.SliderMusic.Value = (pair == null) ? 1f : pair.Value;
            pair = defaults.SoundVolumes.Find((defaultVolumeMatch != null) ? defaultVolumeMatch : (defaultVolumeMatch = SoundOptions.IsDefaultVolume));
            this.SliderVolume.Value = (pair == null) ? 1f : pair.Value;
        }

        /// <summary>
        /// Each branch looks up the pair for the moved slider. If the pair exists, its Value is
        /// overwritten; otherwise a new pair with that Id is appended, so this code never adds a
        /// second entry for an Id it finds. A slider that is not one of the three changes nothing.
        /// </summary>
        private void OnSliderChanged(Slider slider)
        {
            Predicate<SoundGroupPair> match;
            VolumeIdFilter volumeFilter;
            if (slider == this.SliderVolume)
            {
                volumeFilter = new VolumeIdFilter();
                volumeFilter.volumeId = "VOLUME";
                match = volumeFilter.MatchesVolumeId;
                SoundGroupPair pair = this.userConfig.SoundVolumes.Find(match);
                if (pair != null)
                {
                    pair.Value = this.SliderVolume.Value;
                }
                else
                {
                    this.userConfig.SoundVolumes.Add(new SoundGroupPair
                    {
                        Id = volumeFilter.volumeId,
                        Value = this.SliderVolume.Value
                    });
                }
                // The master level goes straight to Unity's global AudioListener.volume rather
                // than to a sound group.
                AudioListener.volume = this.SliderVolume.Value;
            }
            else
            {
                AmbienceIdFilter ambienceFilter;
                if (slider == this.SliderAmbience)
                {
                    ambienceFilter = new AmbienceIdFilter();
                    // The Id is the enum name, the same text IsAmbience compares against, so a
                    // later OnEnable2 finds this pair.
                    ambienceFilter.ambienceId = SoundManager.SoundGroup.AMBIENCE.ToString();
                    match = ambienceFilter.MatchesAmbienceId;
                    SoundGroupPair pair = this.userConfig.SoundVolumes.Find(match);
                    if (pair != null)
                    {
                        pair.Value = this.SliderAmbience.Value;
                    }
                    else
                    {
                        this.userConfig.SoundVolumes.Add(new SoundGroupPair
                        {
                            Id = ambienceFilter.ambienceId,
                            Value = this.SliderAmbience.Value
                        });
                    }
                    // SoundManager applies the group level; the pair only records it in the
                    // config.
                    this.soundManager.SetVolume(SoundManager.SoundGroup.AMBIENCE, this.SliderAmbience.Value);
                }
                else if (slider == this.SliderMusic)
                {
                    MusicIdFilter musicFilter = new MusicIdFilter();
                    musicFilter.musicId = SoundManager.SoundGroup.MUSIC.ToString();
                    match = musicFilter.MatchesMusicId;
                    SoundGroupPair pair = this.userConfig.SoundVolumes.Find(match);
                    if (pair != null)
                    {
                        pair.Value = this.SliderMusic.Value;
                    }
                    else
                    {
                        this.userConfig.SoundVolumes.Add(new SoundGroupPair
                        {
                            Id = musicFilter.musicId,
                            Value = this.SliderMusic.Value
                        });
                    }
                    this.soundManager.SetVolume(SoundManager.SoundGroup.MUSIC, this.SliderMusic.Value);
                }
            }
        }

        /// <summary>
        /// Matchers used by OnEnable2 against the user config, each comparing Id with the enum name
        /// or "VOLUME".
        /// </summary>
        private static bool IsAmbience(SoundGroupPair pair)
        {
            return pair.Id == SoundManager.SoundGroup.AMBIENCE.ToString();
        }

        private static bool IsMusic(SoundGroupPair pair)
        {
            return pair.Id == SoundManager.SoundGroup.MUSIC.ToString();
        }

        private static bool IsVolume(SoundGroupPair pair)
        {
            return pair.Id == "VOLUME";
        }

        private void OnDefaultClicked(Button button)
        {
            this.ResetToDefaults();
        }

        /// <summary>
        /// These make the same comparisons as the matchers above, applied by ResetToDefaults to the
        /// defaults list.
        /// </summary>
        private static bool IsDefaultAmbience(SoundGroupPair pair)
        {
            return pair.Id == SoundManager.SoundGroup.AMBIENCE.ToString();
        }

        private static bool IsDefaultMusic(SoundGroupPair pair)
        {
            return pair.Id == SoundManager.SoundGroup.MUSIC.ToString();
        }

        private static bool IsDefaultVolume(SoundGroupPair pair)
        {
            return pair.Id == "VOLUME";
        }

        /// <summary>
        /// Holds the Id for a Find predicate to compare against; OnSliderChanged fills it before
        /// the lookup and reuses it as the Id of a new pair.
        /// </summary>
        private sealed class VolumeIdFilter
        {
            internal string volumeId;

            public VolumeIdFilter()
            {
            }

            internal bool MatchesVolumeId(SoundGroupPair pair)
            {
                return pair.Id == this.volumeId;
            }
        }

        /// <summary>
        /// Same role as VolumeIdFilter, for the ambience Id.
        /// </summary>
        private sealed class AmbienceIdFilter
        {
            internal string ambienceId;

            public AmbienceIdFilter()
            {
            }

            internal bool MatchesAmbienceId(SoundGroupPair pair)
            {
                return pair.Id == this.ambienceId;
            }
        }

        /// <summary>
        /// Same role as VolumeIdFilter, for the music Id.
        /// </summary>
        private sealed class MusicIdFilter
        {
            internal string musicId;

            public MusicIdFilter()
            {
            }

            internal bool MatchesMusicId(SoundGroupPair pair)
            {
                return pair.Id == this.musicId;
            }
        }
    }
}
