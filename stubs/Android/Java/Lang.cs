// Stand-in for the Java base types that Mono.Android binds (Java.Lang).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Java.Lang
{
    /// <summary>Base of every bound Java type; here a plain .NET object.</summary>
    public class Object : IDisposable, Android.Runtime.IJavaObject
    {
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases nothing in this stub, unlike Mono.Android, where disposing drops the object's
        /// reference to its Java peer.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }
    }

    public interface ICharSequence : IEnumerable<char>, Android.Runtime.IJavaObject
    {
        char CharAt(int index);
        string ToString();
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string value;

        public String(string value)
        {
            this.value = value ?? "";
        }

        public char CharAt(int index) => value[index];
        public override string ToString() => value;
        public override bool Equals(object obj) => obj is String s && s.value == value;
        public override int GetHashCode() => value.GetHashCode();
        public IEnumerator<char> GetEnumerator() => value.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
