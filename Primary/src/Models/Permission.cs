namespace Primary.Models
{
    /// <summary>
    /// One permission of a role's permission groups (Utils/PermissionListUtils): its name, ticked
    /// when the role holds it.
    /// </summary>
    public class Permission : Selectable
    {
        public string Name { get; set; }
    }
}
