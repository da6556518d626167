/*
 * Carries a parameter's text value and the data-type tag that ReplaceParametros switches on.
 */
namespace Primitiva.Helpers
{
    public class Parameter
    {
        public string tipoDato { get; set; }

        public string valor { get; set; }
    }
}
