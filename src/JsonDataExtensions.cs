/*
 * Reads a JsonData as a bool, whether it holds a real boolean or text such as "true".
 */
using LitJson;

/// <summary>
/// LitJson 0.19.0没有JsonData.ValueAsBoolean()，这里补上
/// </summary>
public static class JsonDataExtensions
{
    public static bool ValueAsBoolean(this JsonData data)
    {
        if (data.IsBoolean)
        {
            return (bool)data;
        }
        // bool.Parse ignores case and surrounding spaces, so "True" gives true, while "1" or "yes"
        // throws FormatException.
        return bool.Parse(data.ToString());
    }
}
