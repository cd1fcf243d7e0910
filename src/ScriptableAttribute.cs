/*
 * Declares two COM-visible attributes that only store flags and a label. ScriptableAttribute
 * applies once per assembly, while ScriptMemberAttribute can be repeated on almost any member
 * kind.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(true)]
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
internal sealed class ScriptableAttribute : Attribute
{
	private bool allowed;
	private bool enabled;

	public ScriptableAttribute(bool allowed)
	{
		this.allowed = allowed;
		// Enabled starts true whatever allowed is passed, and can be changed afterwards through
		// its setter.
		this.enabled = true;
	}

	public bool GetAllowed()
	{
		return allowed;
	}

	public bool Enabled
	{
		get { return enabled; }
		set { enabled = value; }
	}
}

[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = true, Inherited = false)]
[ComVisible(true)]
internal sealed class ScriptMemberAttribute : Attribute
{
	private bool primary;
	private bool secondary;
	private string label;
	private bool visible;

	public ScriptMemberAttribute()
	{
		primary = true;
		secondary = true;
		// The default label comes from the string table lookup; the other flags default to true.
		label = StringTable.Get(286204441);
		visible = true;
	}

	public bool Primary
	{
		get { return primary; }
		set { primary = value; }
	}

	public bool Secondary
	{
		get { return secondary; }
		set { secondary = value; }
	}

	public string Label
	{
		get { return label; }
		set { label = value; }
	}

	public bool Visible
	{
		get { return visible; }
		set { visible = value; }
	}
}
