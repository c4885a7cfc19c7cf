/*
 * Reads a packaged file's bytes, opens them as an asset bundle, keeps the bundle's main asset and
 * caches it by path. LoadResource does this within the call. AsyncLoadResourceAndCleanUp either
 * builds the asset at once or hands delivery to MainThreadTask, where Deliver can hold it back
 * while the pause flag is set. UnloadAllResources destroys cached assets except those whose paths
 * are in the keep set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AssetUtility
{
    public static class ResourceLoader
    {
        /// <summary>Bundles up to this many bytes are created at once; larger ones on the next frame.</summary>
        public static int CreateImmidiateThreshold = 0;
    }

    /// <summary>
    /// Loads assets from asset bundles read through the file packages (AFileWrapper) and keeps them
    /// cached by path. Paths registered as do-not-release survive UnloadAllResources. With
    /// EnablePauseFlag set, each asynchronous load waits until PauseFlag is cleared (a debug touch).
    /// </summary>
    public static class ResourceManager
    {
        public static bool EnablePauseFlag = false;
        public static bool PauseFlag = false;

        private static readonly Dictionary<string, UnityEngine.Object> s_cache = new Dictionary<string, UnityEngine.Object>();
        /// <summary>
        /// Filled by AddDonotReleaseOrResolveDepResPath, directly or from an async load with
        /// bDonotRelease; UnloadAllResources passes over these paths.
        /// </summary>
        private static readonly HashSet<string> s_keep = new HashSet<string>();

        public static UnityEngine.Object LoadResource(string path)
        {
            UnityEngine.Object asset;
            // Unity's bool test on asset is false for a destroyed object, so a stale entry falls
            // through to a fresh read.
            if (s_cache.TryGetValue(path, out asset) && asset)
            {
                return asset;
            }
            byte[] bytes = AFileWrapper.af_ReadFileAllBytes(path);
            if (bytes == null)
            {
                Debug.LogWarning("resource not found: " + path);
                return null;
            }
            return CreateAsset(path, bytes);
        }

        private static UnityEngine.Object CreateAsset(string path, byte[] bytes)
        {
            AssetBundle bundle = AssetBundle.CreateFromMemoryImmediate(bytes);
            UnityEngine.Object asset = bundle.mainAsset;
            // Unload(false) drops the bundle's data but keeps the main asset already taken from
            // it, so the cached object stays usable.
            bundle.Unload(false);
            s_cache[path] = asset;
            return asset;
        }

        public static void AsyncLoadResourceAndCleanUp(string path, bool bDonotRelease, bool bResolveDep, Action<UnityEngine.Object> callback)
        {
            if (bDonotRelease)
            {
                AddDonotReleaseOrResolveDepResPath(path);
            }
            UnityEngine.Object cached;
            byte[] bytes = null;
            if (!s_cache.TryGetValue(path, out cached) || !cached)
            {
                bytes = AFileWrapper.af_ReadFileAllBytes(path);
                if (bytes == null)
                {
                    Debug.LogWarning("resource not found: " + path);
                }
            }
            // Only a byte array no longer than CreateImmidiateThreshold, with pausing off, is
            // built within this call; everything else waits for a MainThreadTask run.
            if (bytes != null && bytes.Length <= ResourceLoader.CreateImmidiateThreshold && !EnablePauseFlag)
            {
                callback(CreateAsset(path, bytes));
                return;
            }
            MainThreadTask.Run(delegate() { Deliver(path, bytes, callback, false); });
        }

        private static void Deliver(string path, byte[] bytes, Action<UnityEngine.Object> callback, bool bPaused)
        {
            // With EnablePauseFlag on, the first run sets PauseFlag and reschedules itself with
            // bPaused true; later runs keep rescheduling until PauseFlag is cleared elsewhere,
            // then build the asset.
            if (EnablePauseFlag && !bPaused)
            {
                PauseFlag = true;
            }
            if (PauseFlag)
            {
                MainThreadTask.Run(delegate() { Deliver(path, bytes, callback, true); });
                return;
            }
            callback(bytes != null ? CreateAsset(path, bytes) : null);
        }

        public static void AddDonotReleaseOrResolveDepResPath(string path)
        {
            s_keep.Add(path);
        }

        public static void UnloadAllResources()
        {
            // The keys are copied first because removing from a Dictionary while enumerating it
            // throws.
            foreach (string path in new List<string>(s_cache.Keys))
            {
                if (!s_keep.Contains(path))
                {
                    UnityEngine.Object.Destroy(s_cache[path]);
                    s_cache.Remove(path);
                }
            }
        }

        public static int GetResourceCacheCount(Func<UnityEngine.Object, bool> predicate)
        {
            int count = 0;
            foreach (UnityEngine.Object asset in s_cache.Values)
            {
                // Destroyed entries are skipped, so only live assets that pass predicate are
                // counted.
                if (asset && predicate(asset))
                {
                    ++count;
                }
            }
            return count;
        }
    }
}
