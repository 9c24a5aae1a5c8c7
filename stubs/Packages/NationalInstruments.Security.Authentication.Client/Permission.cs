// Stands in for Permission of the NI authentication client package: one effective permission of a session.
namespace NationalInstruments.Security.Authentication.Client
{
    /// <summary>A permission the current session holds.</summary>
    public class Permission
    {
        public Permission(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
