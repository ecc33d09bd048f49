/*
 * Supplies the plain classes that the hot-fix tests create by name: a script that logs each
 * lifecycle call and its host's name, a script with no overrides beyond Instantiate, a value type
 * with its own ordering and equality comparers, an enumerator that counts down, and a field-only
 * record.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Script classes: the tests load their own assembly as a hot-fix assembly, so these run as
// scripts in the domain, and report what happens to them through the log.
namespace Scripts
{
    public class Hosted : HotFixAbsClass
    {
        private HotFixedObject mHost;

        public override void Instantiate(HotFixedObject obj)
        {
            // The host is stored here, so Awake and ToString depend on Instantiate having run
            // first.
            mHost = obj;
            Debug.Log("script Instantiate " + obj.name);
        }

        public override void Awake() { Debug.Log("script Awake " + mHost.name); }
        public override void Start() { Debug.Log("script Start"); }
        public override void Update() { Debug.Log("script Update"); }
        public override void LateUpdate() { Debug.Log("script LateUpdate"); }
        public override void FixedUpdate() { Debug.Log("script FixedUpdate"); }
        public override void OnDestory() { Debug.Log("script OnDestory"); }
        public override string ToString() { return "hosted by " + mHost.name; }
    }

    public class Bare : HotFixAbsClass
    {
        public override void Instantiate(HotFixedObject obj)
        {
        }
    }

    public class Item
    {
        public int Value;

        public Item(int value)
        {
            Value = value;
        }

        /// <summary>
        /// A public CompareTo that does not implement IComparable, so it is only reached when
        /// called by name.
        /// </summary>
        public int CompareTo(Item other)
        {
            return Value.CompareTo(other.Value);
        }
    }

    public class Descending : IComparer<Item>
    {
        public int Compare(Item x, Item y)
        {
            return y.Value.CompareTo(x.Value);
        }
    }

    public class SameParity : IEqualityComparer<Item>
    {
        /// <summary>
        /// Parity via %, so 2 and 4 are equal, but -1 % 2 is -1, so -1 and 1 differ. GetHashCode
        /// uses the same remainder to stay consistent.
        /// </summary>
        public bool Equals(Item x, Item y)
        {
            return x.Value % 2 == y.Value % 2;
        }

        public int GetHashCode(Item obj)
        {
            return obj.Value % 2;
        }
    }

    public class Countdown : IEnumerator<object>
    {
        private int mLeft = 3;

        object IEnumerator<object>.Current { get { return null; } }
        object IEnumerator.Current { get { return null; } }

        public bool MoveNext()
        {
            Debug.Log("countdown " + mLeft);
            // The post-decrement logs 3, 2, 1, 0 and returns true three times, then false on the
            // fourth call. Reset restores 3.
            return mLeft-- > 0;
        }

        public void Reset() { mLeft = 3; }
        public void Dispose() { }
    }

    public class Score
    {
        public string name;
        public int points;
    }
}
