/*
 * Keeps the user's chosen avatar URL and a cache of presets keyed by URL. The cache is filled from
 * the inspector's male and female lists and from downloads run by AvatarDownloadWrapper.
 * TryGetAvatarInstance and TryGetAvatarPreset answer at once when the URL is cached. Otherwise
 * they start one shared download per URL and queue each caller's callback. When the download
 * finishes, OnAvatarPresetLoaded stores the preset, serves the queued callbacks and clears them. A
 * failure drops the queue instead. PoolAvatar takes instances back for reuse before new ones are
 * instantiated.
 */
using System.Collections.Generic;
using ReadyPlayerMe.Core;
using UnityEngine;

namespace Miveno
{
	public class UserAvatarManager : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake, so other components must not read it earlier. The last instance to wake
		/// overwrites it.
		/// </summary>
		public static UserAvatarManager Instance;

		[Header("Asset References")]
		[SerializeField]
		private UrlConfig urlConfig;
		
		[SerializeField]
		private RuntimeAnimatorController femaleAnimatorController;

		[SerializeField]
		private Avatar femaleAvatarDefintion;

		[SerializeField]
		private RuntimeAnimatorController maleAnimatorController;

		[SerializeField]
		private Avatar maleAvatarDefintion;

		private string userAvatar;
		/// <summary>
		/// A changed value is stored, saved to the profile and announced with
		/// SelectedAvatarChanged, carrying the new URL. Assigning the same URL does nothing.
		/// </summary>
		public string UserAvatar
		{
			get => userAvatar;
			set
			{
				if(userAvatar != value)
				{
					userAvatar = value;
					MainManager.Instance.UserProfileSettings.avatarUrl = userAvatar;
					MainManager.Instance.UserProfileSettings.Save();
					EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.SelectedAvatarChanged, userAvatar);
				}
			}
		}


		[Tooltip("List of male preset avatars for quick selection")]
		[SerializeField]
		public List<AvatarPreset> MalePresets = new();

		[SerializeField]
		public string defaultAvatar;


		[Tooltip("List of female preset avatars for quick selection")]
		[SerializeField]
		public List<AvatarPreset> FemalePresets = new();

		/// <summary>
		/// Presets per URL, from the inspector lists and from finished downloads.
		/// </summary>
		private Dictionary<string, AvatarPreset> AvatarLookup = new();
		/// <summary>
		/// Inactive instances returned through PoolAvatar, per URL, handed out first in, first out.
		/// </summary>
		private Dictionary<string, Queue<GameObject>> AvatarPools = new();

		/// <summary>
		/// Callers waiting for an instance, per URL. Each one receives its own instance when the
		/// download finishes.
		/// </summary>
		private Dictionary<string, List<System.Action<string, GameObject>>> AvatarDownloadLoadCallbacks = new();
		/// <summary>
		/// Callers waiting for a preset, per URL.
		/// </summary>
		private Dictionary<string, List<System.Action<string, AvatarPreset>>> AvatarPresetDownloadLoadCallbacks = new();
		/// <summary>
		/// Downloads in progress, one per URL. An entry is removed when its download ends, so a later
		/// request for a URL that failed downloads it again.
		/// </summary>
		private Dictionary<string, AvatarDownloadWrapper> DownloadWrappers = new();



		public bool TryGetAvatarInstance(string avatarUrl, out GameObject avatar, System.Action<string,GameObject> OnAvatarLoaded = null)
		{
			// Order: a pooled instance first, then a clone of a cached prefab, else a download.
			// The out value is null only in the download case.
			if(AvatarPools.ContainsKey(avatarUrl) && AvatarPools[avatarUrl].Count > 0)
			{
				avatar = AvatarPools[avatarUrl].Dequeue();
				avatar.gameObject.SetActive(true);
				return true;
			}

			if(AvatarLookup.ContainsKey(avatarUrl))
			{
				avatar = Instantiate(AvatarLookup[avatarUrl].AvatarPrefab);
				avatar.gameObject.SetActive(true);
				// Masculine gets the male rig and controller. Every other gender value gets the
				// female pair.
				if(AvatarLookup[avatarUrl].AvatarMetadata.OutfitGender == OutfitGender.Masculine)
				{
					avatar.GetComponent<Animator>().avatar = maleAvatarDefintion;
					avatar.GetComponent<Animator>().runtimeAnimatorController = maleAnimatorController;
				}
				else
				{
					avatar.GetComponent<Animator>().avatar = femaleAvatarDefintion;
					avatar.GetComponent<Animator>().runtimeAnimatorController = femaleAnimatorController;
				}
				avatar.GetComponent<Animator>().applyRootMotion = false;
				return true;
			}

			// The callback, if given, receives an instance later. The caller gets false and null
			// now.
			DownloadAvatar(avatarUrl, OnAvatarLoaded);
			avatar = null;
			return false;
		}
		
		public bool TryGetAvatarPreset(string avatarUrl, out AvatarPreset avatarPreset, System.Action<string, AvatarPreset> OnAvatarPresetLoaded = null)
		{
			if (AvatarLookup.ContainsKey(avatarUrl))
			{
				avatarPreset = AvatarLookup[avatarUrl];
				return true;
			}

			// Without a callback, this call only starts the download, and the caller must ask
			// again later.
			if (OnAvatarPresetLoaded != null)
			{
				if (!AvatarPresetDownloadLoadCallbacks.ContainsKey(avatarUrl))
				{
					AvatarPresetDownloadLoadCallbacks.Add(avatarUrl, new List<System.Action<string, AvatarPreset>>());
				}

				AvatarPresetDownloadLoadCallbacks[avatarUrl].Add(OnAvatarPresetLoaded);
			}
			
			DownloadAvatar(avatarUrl);
			avatarPreset = null;
			return false;
		}

		public void PoolAvatar(string url, GameObject avatar)
		{
			// The instance is hidden, set back to the Default layer and parented under this
			// manager before queuing. TryGetAvatarInstance then only reactivates it.
			avatar.gameObject.SetActive(false);
			avatar.SetGameLayerRecursive(LayerMask.NameToLayer("Default"));
			avatar.transform.SetParent(transform);

			if(!AvatarPools.ContainsKey(url))
			{
				AvatarPools.Add(url, new Queue<GameObject>());
			}

			AvatarPools[url].Enqueue(avatar);
		}

		private void Awake() {
				Instance = this;
		}

		void Start()
		{
			// Loads the saved URL here, so its SelectedAvatarChanged may fire before other
			// components subscribe. A new user, with no saved URL, gets the default avatar.
			string savedAvatar = MainManager.Instance.UserProfileSettings.avatarUrl;
			UserAvatar = string.IsNullOrEmpty(savedAvatar) ? defaultAvatar : savedAvatar;

			// Presets are indexed after UserAvatar is set. A URL present in both lists keeps its
			// male entry.
			foreach(var avatar in MalePresets) {
				if(!AvatarLookup.ContainsKey(avatar.ReadyPlayerMeURL)) {
					AvatarLookup.Add(avatar.ReadyPlayerMeURL, avatar);
				}
			}

			foreach(var avatar in FemalePresets)
			{
				if(!AvatarLookup.ContainsKey(avatar.ReadyPlayerMeURL))
				{
					AvatarLookup.Add(avatar.ReadyPlayerMeURL, avatar);
				}
			}

			// Prefetches a saved avatar that is not a preset, unless a download for it is already
			// running.
			if(!string.IsNullOrEmpty(UserAvatar) && !AvatarLookup.ContainsKey(UserAvatar) && !DownloadWrappers.ContainsKey(UserAvatar))
			{
				DownloadAvatar(UserAvatar);
			}
		}

		private void DownloadAvatar(string url, System.Action<string, GameObject> OnAvatarLoaded = null)
		{
			// Only the first request for a URL creates a wrapper. Later requests just add their
			// callback.
			if(!DownloadWrappers.ContainsKey(url))
			{
				DownloadWrappers.Add(url, new AvatarDownloadWrapper(url));
				DownloadWrappers[url].LoadAvatarData(OnAvatarPresetLoaded, OnAvatarPresetLoadFailed);
			}

			if(OnAvatarLoaded != null)
			{
				if(!AvatarDownloadLoadCallbacks.ContainsKey(url))
				{
					AvatarDownloadLoadCallbacks.Add(url, new List<System.Action<string, GameObject>>());
				}

				AvatarDownloadLoadCallbacks[url].Add(OnAvatarLoaded);
			}
		}

		private void OnAvatarPresetLoaded(string url, AvatarPreset preset)
		{
			if(!AvatarLookup.ContainsKey(url))
			{
				AvatarLookup.Add(url, preset);
			}
			else
			{
				AvatarLookup[url] = preset;
			}

			// The downloaded prefab is hidden and kept under this manager as the template that
			// TryGetAvatarInstance clones.
			AvatarLookup[url].AvatarPrefab.SetActive(false);
			AvatarLookup[url].AvatarPrefab.transform.SetParent(transform);

			if(AvatarDownloadLoadCallbacks.ContainsKey(url))
			{
				// AvatarLookup now holds the URL, so each call takes from the pool or instantiates
				// and never downloads again. Every waiting callback gets a separate instance.
				foreach(var callback in AvatarDownloadLoadCallbacks[url])
				{
					TryGetAvatarInstance(url, out var avatarInstance);
					callback.Invoke(url, avatarInstance);
				}

				AvatarDownloadLoadCallbacks[url].Clear();
			}

			if(AvatarPresetDownloadLoadCallbacks.ContainsKey(url))
			{
				foreach(var callback in AvatarPresetDownloadLoadCallbacks[url])
				{
					callback.Invoke(url, preset);
				}
				AvatarPresetDownloadLoadCallbacks[url].Clear();
			}

			if(DownloadWrappers.ContainsKey(url))
			{
				DownloadWrappers.Remove(url);
			}
		}

		private void OnAvatarPresetLoadFailed(string url, string error)
		{
			Debug.LogError($"Failed to Load Avatar: " + url);
			// Nothing was loaded for the waiting callers; they ask again, and a new download starts.
			AvatarDownloadLoadCallbacks.Remove(url);
			AvatarPresetDownloadLoadCallbacks.Remove(url);
			DownloadWrappers.Remove(url);
		}
	}
}
