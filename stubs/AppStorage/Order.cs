// Replaces the order model of the NuGet package AppStorage (not served), with the members EndOrder.OrderInfo reads.
namespace AppStorage
{
    public class Order
    {
        public Client client { get; set; }

        public string instruction { get; set; }
    }

    public class Client
    {
        public string name { get; set; }
    }
}
