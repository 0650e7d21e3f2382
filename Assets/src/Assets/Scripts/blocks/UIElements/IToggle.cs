using System;

/// <summary>
/// A toggle a PToggleGroupElement can group: it has a value, can be set and reports its changes.
/// </summary>
public interface IToggle
{
    bool Value { get; }
    void SetValue(bool val, bool callOnValueChageEvent = false);
    /// <summary>
    /// PToggleGroupElement registers its own handler here on every toggle it collects.
    /// </summary>
    void SetValueChangedCallback(Action<bool> callback);
}
