// Stand-in for the maker's JGeneral.pub_function: a property of a model read by its name.
namespace JGeneral
{
    public static partial class pub_function
    {
        /// <summary>The value of the model's public property of that name; "" when it has none or it is null.</summary>
        public static object GetObjectProperty(object model, string name)
        {
            System.Reflection.PropertyInfo p = model == null ? null : model.GetType().GetProperty(name);
            return (p == null ? null : p.GetValue(model, null)) ?? string.Empty;
        }
    }
}
