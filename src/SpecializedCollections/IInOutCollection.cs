/*
 * Defines linked collections. An output collection takes arrays of items to add or remove and
 * holds child input collections. An input collection names its Parent and takes arrays of that
 * parent's added or removed items through OnParentAdded and OnParentRemoved. Both share
 * visibility, clear, reset, refresh and cancel operations.
 */
using System.Collections;
using System.Collections.Generic;

namespace MediaManager.SpecializedCollections
{
    public interface IInOutCollection
    {
        string DebugName { get; set; }

        bool IsVisible {get;set;}

        void Clear();
        void Reset();
        void UpdateObservableList();
        void Cancel();
    }

    public interface IOutputCollection<T> : IInOutCollection, IEnumerable<T>
    {
        void Add(T[] items);
        bool Remove(T[] items);

        void AddChild(IInputCollection<T> childCollection);
        void RemoveChild(IInputCollection<T> childCollection);
    }

    public interface IInputCollection<T> : IInOutCollection
    {
        IOutputCollection<T> Parent { get; }

        void OnParentAdded(T[] items);
        void OnParentRemoved(T[] items);
    }
}
