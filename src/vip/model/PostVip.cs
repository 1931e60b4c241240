/*
 * Plain data holder for a member's id, name, phone numbers, tag, address and description, with no
 * behavior.
 */
namespace RenlaDex.vip.model
{
    public class PostVip
    {
        public string Id { get; set; }

        public string VipName { get; set; }

        public string MobilePhone { get; set; }

        public string Telephone { get; set; }

        public string Tag { get; set; }

        public string Address { get; set; }

        public string Description { get; set; }
    }
}
