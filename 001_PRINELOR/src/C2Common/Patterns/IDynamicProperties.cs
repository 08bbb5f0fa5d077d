namespace C2Common.Patterns
{
    /// <summary>An object whose properties can be read and written by name.</summary>
    public interface IDynamicProperties
    {
        string[] PropertyNames { get; }
        object GetPropertyValue(string strPropertyName);
        void SetPropertyValue(string strPropertyName, object value);
    }
}
