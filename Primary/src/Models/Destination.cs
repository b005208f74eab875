/*
 * Plain data record for one destination: nullable Id, name, code, alias and two expression
 * strings, deriving from Selectable like Country and ExpressModel.
 */
namespace Primary.Models
{
    /// <summary>
    /// A destination of DynamicDataProvider.Destination.
    /// </summary>
    public class Destination : Selectable
    {
        public int? Id { get; set; }

        public string Name { get; set; }

        public string PostcodeExpression { get; set; }

        public string PhoneExpression { get; set; }

        public string Code { get; set; }

        public string Alias { get; set; }
    }
}
