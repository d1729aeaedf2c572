// Stand-in for Unity's Addressables package: a registry of assets by key, whose loads finish at once.
using System;
using System.Collections.Generic;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly Locator locator = new Locator();

        public static IEnumerable<IResourceLocator> ResourceLocators => new IResourceLocator[] { locator };

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            bool found = key != null && locator.Assets.TryGetValue(key, out Object asset) && asset is TObject;
            return found
                ? new AsyncOperationHandle<TObject>((TObject)(object)locator.Assets[key], AsyncOperationStatus.Succeeded)
                : new AsyncOperationHandle<TObject>(default, AsyncOperationStatus.Failed);
        }

        /// <summary>
        /// Adds an asset under its key. Not part of the package: the host program fills the registry.
        /// </summary>
        public static void Register(object key, Object asset) => locator.Assets[key] = asset;

        private sealed class Locator : IResourceLocator
        {
            public readonly Dictionary<object, Object> Assets = new Dictionary<object, Object>();

            public IEnumerable<object> Keys => Assets.Keys;
        }
    }

    public class AssetReference
    {
        public AssetReference(string guid)
        {
            RuntimeKey = guid;
        }

        public virtual object RuntimeKey { get; }

        /// <summary>
        /// Any non-empty string key counts as valid in this stub, whereas the Addressables package
        /// requires the key to parse as a GUID.
        /// </summary>
        public bool RuntimeKeyIsValid() => RuntimeKey is string key && key.Length > 0;
    }

    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid)
        {
        }
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        IEnumerable<object> Keys { get; }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    /// <summary>
    /// A load that has already finished: a handler attached to Completed runs at once.
    /// </summary>
    public struct AsyncOperationHandle<TObject>
    {
        internal AsyncOperationHandle(TObject result, AsyncOperationStatus status)
        {
            Result = result;
            Status = status;
        }

        public TObject Result { get; }

        public AsyncOperationStatus Status { get; }

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add => value(this);
            // Removing a handler does nothing in this stub, since add has already run it.
            remove { }
        }

        public TObject WaitForCompletion() => Result;
    }
}
