// Stand-in for the portals' user account (login service and personal data register).
namespace PortalStandIn {
    public class Account {
        public string Login;
        public string Password;
        public string FirstName = "Jan";
        public string SecondName = "";
        public string LastName = "Kowalski";
        public string Pesel = "44051401359";
        public string Phone = "500100200";
        public string Email = "jan.kowalski@example.com";
    }
}
