/*
 * Adds typed callbacks to LoadUrl: getResult turns a finished WWW into a T, and unloadData
 * receives a bool flag with the loaded value. The two constructors differ only in whether
 * remoteUrl reaches the base.
 */
using System;
using UnityEngine;

namespace Alsanor.Downloads
{
    public class LoadUrl<T> : LoadUrl
    {
        public Func<WWW, T> getResult;
        public Action<bool, T> unloadData;

        public LoadUrl(string relativePath, Func<WWW, T> getResult, Action<bool, T> unloadData) : base(relativePath) {
            this.getResult = getResult;
            this.unloadData = unloadData;
        }

        public LoadUrl(string relativePath, string remoteUrl, Func<WWW, T> getResult, Action<bool, T> unloadData) : base(relativePath, remoteUrl) {
            this.getResult = getResult;
            this.unloadData = unloadData;
        }
    }
}
