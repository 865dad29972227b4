/*
 * Guest details carried inside an order of the guest screen context.
 */
namespace Plugin.App.Models
{
    public class Client
    {
        public string Name { get; set; }

        public string Surname { get; set; }

        public string CardNumber { get; set; }

        public string PhoneNumber { get; set; }
    }
}
