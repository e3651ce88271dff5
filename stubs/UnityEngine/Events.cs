// Stand-in for the Unity engine (UnityEngine.Events): listener lists invoked in the order they were added.
using System.Collections.Generic;

namespace UnityEngine.Events;

public delegate void UnityAction();
public delegate void UnityAction<T0>(T0 arg0);

public class UnityEvent
{
    private readonly List<UnityAction> _calls = new();

    public void AddListener(UnityAction call) { if (call != null) _calls.Add(call); }
    public void RemoveListener(UnityAction call) => _calls.Remove(call);

    // A copy, so a listener that adds or removes listeners does not disturb this round.
    public void Invoke() { foreach (UnityAction call in _calls.ToArray()) call(); }
}

public class UnityEvent<T0>
{
    private readonly List<UnityAction<T0>> _calls = new();

    public void AddListener(UnityAction<T0> call) { if (call != null) _calls.Add(call); }
    public void RemoveListener(UnityAction<T0> call) => _calls.Remove(call);

    public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in _calls.ToArray()) call(arg0); }
}
