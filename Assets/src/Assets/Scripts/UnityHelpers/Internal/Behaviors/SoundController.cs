/*
 * Plays music and sounds through the AudioSource on the controller's own object.
 * InstanceCrossScene is a single object kept across scene loads, for background music. Instance
 * returns a scene controller other than that one, creating one if needed. AddBackgroundTrack
 * registers tracks into named groups, and PlayBackGroundGroup picks one track at random and loops
 * it. The sound and music switches are static and shared by all instances; the music switch also
 * mutes the cross-scene source at once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.UnityHelpers.Internal.Behaviors
{
    /// <summary>
    /// Background music by groups of tracks (cross-scene instance) and single sounds (scene instance),
    /// through AudioSource.
    /// </summary>
    public class SoundController : MonoBehaviour
    {
        private static bool _isSoundOn = true;
        private static bool _isMusicOn = true;
        private static SoundController _crossScene;

        private readonly Dictionary<string, List<string>> _groups = new Dictionary<string, List<string>>();
        private string _playingGroup;

        public static SoundController Instance
        {
            get
            {
                var instance = FindObjectOfType<SoundController>();
                // The cross-scene object is excluded, so scene sounds never land on it; if no
                // other controller is found, a new object is created.
                return instance != null && instance != _crossScene ? instance : new GameObject("SoundController").AddComponent<SoundController>();
            }
        }

        public static SoundController InstanceCrossScene
        {
            get
            {
                if (_crossScene == null)
                {
                    var go = new GameObject("SoundControllerCrossScene");
                    DontDestroyOnLoad(go);
                    _crossScene = go.AddComponent<SoundController>();
                }
                return _crossScene;
            }
        }

        public static bool IsSoundOn
        {
            get { return _isSoundOn; }
            set { _isSoundOn = value; }
        }

        public static bool IsMusicOn
        {
            get { return _isMusicOn; }
            set
            {
                _isMusicOn = value;
                // Only the cross-scene source is muted or unmuted here; a scene instance's music
                // keeps its mute state until its next PlayBackGroundGroup.
                if (_crossScene != null)
                    _crossScene.GetComponent<AudioSource>().mute = !value;
            }
        }

        public void AddBackgroundTrack(string group, string clipResource)
        {
            List<string> tracks;
            // A group is created with its first track. Adding the same clip twice doubles its
            // chance of being picked.
            if (!_groups.TryGetValue(group, out tracks))
            {
                tracks = new List<string>();
                _groups.Add(group, tracks);
            }
            tracks.Add(clipResource);
        }

        /// <summary>
        /// Plays a random track of the group, unless that group is already playing.
        /// </summary>
        public void PlayBackGroundGroup(string group)
        {
            // Asking for the group already playing leaves the current track running instead of
            // restarting it with a new random pick.
            if (_playingGroup == group)
                return;

            _playingGroup = group;
            // The group must have been registered on this same instance, because the dictionary
            // indexer throws for an unknown key.
            var tracks = _groups[group];
            var source = GetComponent<AudioSource>();
            // The integer Random.Range excludes its upper bound, so with 3 tracks the index is 0,
            // 1 or 2.
            source.clip = Resources.Load<AudioClip>(tracks[Random.Range(0, tracks.Count)]);
            source.loop = true;
            // With music off, the track starts muted rather than not at all, so turning music on
            // through IsMusicOn unmutes the running cross-scene track.
            source.mute = !_isMusicOn;
            source.Play();
        }

        public void PlaySound(string clipResource)
        {
            if (_isSoundOn)
                GetComponent<AudioSource>().PlayOneShot(Resources.Load<AudioClip>(clipResource));
        }
    }
}
