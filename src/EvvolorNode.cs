using System;
using System.Collections.Generic;

public class EvvolorNode
{
	public EvvolorNode Parent;
	public bool Dirty;

	public static bool bIsEvvolorDirty = false;

	/// <summary>
	/// Raw JSON values.
	/// </summary>
    public object Value
    {
        get;
        private set;
    }

	/// <summary>
	/// Default constructor.
	/// </summary>
    public EvvolorNode()
    {
        this.Parent = null;
        this.Value = null;
    }

	/// <summary>
	/// Accesses a dictionary by key.
	/// </summary>
    public EvvolorNode this[string index]
    {
        get
        {
            EvvolorNode node = null;
            if(this.Value is Dictionary<string, EvvolorNode>)
            {
                var dict = this.Value as Dictionary<string, EvvolorNode>;
                if (dict.ContainsKey(index))
                {
                    node = dict[index];
                }
                else
                {
                    node = new EvvolorNode();
                    dict[index] = node;
                }
            }
            return node;
        }
    }

	/// <summary>
	/// Determine if a node's value is a dictionary that has a key set for the given index.
	/// </summary>
	public bool ContainsKey(string index) {
		if (this.Value is Dictionary<string, EvvolorNode>) {
            var dict = this.Value as Dictionary<string, EvvolorNode>;
			return dict.ContainsKey(index);
		}
		return false;
	}

	/// <summary>
	/// Interprets the value as a boolean.
	/// </summary>
	public bool AsBool()
	{
		bool valueAsBool = false;
		if (this.Value is string)
		{
			string val = this.Value as string;
			valueAsBool = (("0" != val) && ("false" != val.ToLower()) && (string.Empty != val));
		}
		return valueAsBool;
	}

	/// <summary>
	/// Interprets the value as a dictionary.
	/// </summary>
	public Dictionary<string, EvvolorNode> AsDictionary()
	{
		Dictionary<string, EvvolorNode> valueAsDict = new Dictionary<string, EvvolorNode>();
        if (this.Value is Dictionary<string, EvvolorNode>)
		{
            valueAsDict = this.Value as Dictionary<string, EvvolorNode>;
		}
		return valueAsDict;
	}

	/// <summary>
	/// Interprets the value as a float.
	/// </summary>
	public float AsFloat()
	{
		float valueAsFloat = 0f;
		if (this.Value is string)
		{
			float.TryParse(this.Value as string, out valueAsFloat);
		}
		return valueAsFloat;
	}

	/// <summary>
	/// Interprets the value as an int.
	/// </summary>
	public int AsInt()
	{
		int valueAsInt = 0;
		if (this.Value is string)
		{
			int.TryParse(this.Value as string, out valueAsInt);
		}
		return valueAsInt;
	}

	/// <summary>
	/// Interprets the value as a long.
	/// </summary>
	public long AsLong()
	{
		long valueAsLong = 0L;
		if (this.Value is string)
		{
			long.TryParse(this.Value as string, out valueAsLong);
		}
		return valueAsLong;
	}

	/// <summary>
	/// Interprets the value as a list.
	/// </summary>
	public List<EvvolorNode> AsList()
	{
		List<EvvolorNode> valueAsList = new List<EvvolorNode>();
        if (this.Value is List<EvvolorNode>)
		{
            valueAsList = this.Value as List<EvvolorNode>;
		}
		return valueAsList;
	}

	/// <summary>
	/// Interprets the value as a string.
	/// </summary>
	public string AsString()
	{
		string valueAsString = string.Empty;
		if (this.Value is string)
		{
			valueAsString = this.Value as string;
		}
		return valueAsString;
	}

	/// <summary>
	/// Sets the value.
	/// </summary>
   	public void SetValue(string val)
    {
		// Dirty is only set if the value is different.
		if (this.Value is string) {
			var temp = this.Value as string;
		    if (temp.CompareTo(val) != 0) {
		        this.Mark();
		    }
		}
		else {
			this.Mark();
		}
        this.Value = val;
    }

	/// <summary>
	/// Sets the value. (Converts to string)
	/// </summary>
	public void SetValue(int val)
	{
		this.SetValue(val.ToString());
	}

	/// <summary>
	/// Sets the value. (Converts to string)
	/// </summary>
	public void SetValue(long val)
	{
		this.SetValue(val.ToString());
	}

	/// <summary>
	/// Sets the value. (Converts to string)
	/// </summary>
	public void SetValue(float val)
	{
		this.SetValue(val.ToString());
	}

	/// <summary>
	/// Sets the value.
	/// </summary>
	public void SetValue(Dictionary<string, EvvolorNode> val)
	{
		this.Value = val;
		this.Mark();
	}

	/// <summary>
	/// Sets the value.
	/// </summary>
	public void SetValue(List<EvvolorNode> val)
	{
		this.Value = val;
		this.Mark();
	}

	/// <summary>
	/// Converts value to string.
	/// </summary>
	public override string ToString()
	{
		return this.AsString();
	}

	/// <summary>
	/// Marks this node and the global state as dirty.
	/// </summary>
	private void Mark()
	{
		this.Dirty = true;
		bIsEvvolorDirty = true;
	}
}
