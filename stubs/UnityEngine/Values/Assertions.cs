// Stand-in for the Unity engine: UnityEngine.Assertions (src imports the namespace but calls none of its checks).
using System;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }
}
