/*
 * A LoadEntry for typed downloads that builds a WWW request from loadFromUrl and turns the
 * finished request into a result with the getResult function taken from its LoadUrl<T>. Result
 * casts the wooroutine's return value to T.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Alsanor.Downloads
{
    public abstract class GenericLoadEntry<T> : LoadEntry
    {
        private Func<WWW, T> getResult;

        public GenericLoadEntry(LoadUrl<T> loadUrl) : base(loadUrl) {
            getResult = loadUrl.getResult;
        }

        public System.Action<bool> unloadData;

        public T Result {
            get {
                return (T) wooroutine.ReturnValue;
            }
        }

        protected override void UnloadData(bool unloadCompletely) {
            // The unload callback runs only when the download finished without failing and a
            // handler has been assigned.
            if (IsFinished && !IsFailed && unloadData != null) {
                unloadData(unloadCompletely);
            }
        }

        protected override WWW GetWWW(int attempts) {
            return new WWW(loadFromUrl);
        }

        protected override object GetResult(WWW www) {
            return getResult(www);
        }
    }
}
