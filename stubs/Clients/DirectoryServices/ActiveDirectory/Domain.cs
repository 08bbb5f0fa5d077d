// Stand-in for System.DirectoryServices.ActiveDirectory.Domain (Mono has no GetCurrentDomain): the
// domain is the one whose default naming context the configured directory server holds.
namespace System.DirectoryServices.ActiveDirectory
{
    public class Domain
    {
        private Domain(string strName) { Name = strName; }

        public string Name { get; private set; }

        public static Domain GetCurrentDomain() { return new Domain(LdapDirectory.DomainName); }

        public override string ToString() { return Name; }
    }
}
