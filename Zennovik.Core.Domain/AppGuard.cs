namespace Zennovik.Core.Domain;

/// <summary>
/// An access rule for one action of one controller of an application, under one HTTP method.
/// </summary>
public class AppGuard
{
    public Guid Id { get; set; }
    public string ApplicationName { get; set; }
    public string ControllerName { get; set; }
    public string ActionName { get; set; }
    public string HttpMethod { get; set; }
}
