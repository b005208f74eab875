/*
 * Plain data record for a destination, with a nullable Id, code, alias and two expression strings.
 */
namespace LineSetting.Models
{
    /// <summary>
    /// 目的地
    /// </summary>
    public class Destination
    {
        public int? Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Stored as plain text, and nothing in this class checks or applies it.
        /// </summary>
        public string PostcodeExpression { get; set; }

        public string PhoneExpression { get; set; }

        public string Code { get; set; }

        public string Alias { get; set; }
    }
}
