/*
 * Login response: user name, priority, password-change flag and expiry, a role with its permission
 * strings, and contact data with an address.
 */
namespace RiseConnector.APIModel; 
public class Address
{
    public string city { get; set; }
    public string street { get; set; }
    public string zipCode { get; set; }
}

public class Contact
{
    public Address address { get; set; }
    /// <summary>
    /// Contact fields other than address are typed object, so their JSON type is not fixed here.
    /// </summary>
    public object emailAddress { get; set; }
    public object firstName { get; set; }
    public object lastName { get; set; }
    public object middleName { get; set; }
    public object phoneNumber { get; set; }
    public object title { get; set; }
}

public class Permissions
{
    public string[] permissions { get; set; }
    public string role { get; set; }
}

public class CAPIJsonRiseLoginResponse
{
    public Contact contact { get; set; }
    /// <summary>
    /// A missing key leaves false, so absence reads as no change required.
    /// </summary>
    public bool passwordChangeRequired { get; set; }
    public string passwordExpiresOn { get; set; }
    public Permissions permissions { get; set; }
    public int priority { get; set; }
    public string username { get; set; }
}
