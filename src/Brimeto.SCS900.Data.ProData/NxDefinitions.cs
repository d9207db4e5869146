/*
 * Declares two attribute classes that carry simple settings as metadata. FlagAttribute may appear
 * only once, on an assembly, and stores its constructor value twice: InitialValue stays fixed
 * while CurrentValue can be reassigned afterwards. TagAttribute may be applied repeatedly to most
 * kinds of code element. It starts with every flag set to true and a label built by
 * CharXorHelper.XorString, and any attribute usage can override these through named properties.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
[System.Runtime.InteropServices.ComVisible(true)]
internal sealed class FlagAttribute : Attribute
{
    private bool _initialValue;

    private bool _currentValue;

    public FlagAttribute(bool initialValue)
    {
        // Both fields begin equal, so comparing CurrentValue with InitialValue shows whether the
        // value was changed after construction.
        this._initialValue = initialValue;
        this._currentValue = initialValue;
    }

    public bool InitialValue { get { return this._initialValue; } }

    public bool CurrentValue { get { return this._currentValue; } set { this._currentValue = value; } }
}

[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum
              | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event
              | AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.Delegate,
                AllowMultiple = true, Inherited = false)]
[System.Runtime.InteropServices.ComVisible(true)]
internal sealed class TagAttribute : Attribute
{
    private bool   _enabled;

    private bool   _required;

    private string _label;

    private bool   _hidden;

    public TagAttribute()
    {
        this._enabled   = true;
        this._required  = true;
        this._label     = CharXorHelper.XorString("", 57814);
        this._hidden    = true;
    }

    public bool Enabled { get { return this._enabled; } set { this._enabled = value; } }

    public bool Required { get { return this._required; } set { this._required = value; } }

    public string Label { get { return this._label; } set { this._label = value; } }

    public bool Hidden { get { return this._hidden; } set { this._hidden = value; } }
}
