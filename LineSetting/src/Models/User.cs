/*
 * Plain record of three text properties, Id included, with no change notification.
 */
namespace LineSetting.Models
{
    /// <summary>
    /// 用户
    /// </summary>
    public class User
    {
        public string Id { get; set; }

        public string Account { get; set; }

        public string Name { get; set; }
    }
}
