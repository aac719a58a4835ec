/*
 * A stored user: Id is matched to the NameIdentifier claim, and standings prefer ShowName.
 */
using System.Collections.Generic;

namespace YGOVN2.Shared
{
    public class CustomUser
    {
        public string Id { get; set; }
        public string UserName { get; set; }
        public string ShowName { get; set; }
        public string Image { get; set; }
        public List<string> Roles { get; set; } = new List<string>();
    }
}
