/*
 * Holds one named, typed value. Its setter checks the type, passes the value through Validate and
 * raises ValueChanged only when the value actually changes.
 */
using System;
using System.Collections;

public class PropertyItem : IPropertyItem
{
    object m_value;

    public string Name { get; set; }
    public int DisplayName { get; set; }
    public bool IsReadOnly { get; set; }
    public Type Type { get; set; }
    public object Value
    {
        get => m_value;
        set
        {
            // Type must be set first. Null is refused for value types, and a rejected value leaves
            // the old one in place.
            if (value == null && Type.IsValueType ||
                value != null && !Type.IsAssignableFrom(value.GetType()))
            {
                UnityEngine.Debug.LogError(string.Format("类型不匹配: Name={0}, Type={1}", Name, Type));
                return;
            }
            value = Validate(value);
            bool changed = false;
            if (m_value == null)
            {
                changed = (value != null);
            }
            else
            {
                changed = (value == null || !m_value.Equals(value));
            }
            if (changed)
            {
                m_value = value;
                // 改变事件
                if (ValueChanged != null)
                {
                    ValueChanged();
                }
            }
        }
    }

    public event Action ValueChanged;

    public object Minimum { get; set; }

    public object Maximum { get; set; }

    public virtual object Validate(object value)
    {
        // 是否满足 IComparable
        if (typeof(System.IComparable).IsAssignableFrom(Type) &&
            Comparer.Default.Compare(Minimum, Maximum) < 0)
        {
            // 判断边界
            if (Comparer.Default.Compare(value, Minimum) < 0)
            {
                return Minimum;
            }
            else if (Comparer.Default.Compare(value, Maximum) > 0)
            {
                return Maximum;
            }
        }
        return value;
    }
}
