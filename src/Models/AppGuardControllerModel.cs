/*
 * Carries descriptive data for one controller or action: its key, names, attributes, return type
 * and authorize attribute, with IsController marking which of the two it is.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace Zennovik.Core.Business.Models;

internal class AppGuardControllerModel
{
    public string Key { get; set; }
    public string Controller { get; set; }
    public string Action { get; set; }
    public IEnumerable<Attribute> Attributes { get; set; }

    public string ReturnType { get; set; }
    public AuthorizeAttribute AuthAttribute { get; set; }
    public bool IsController { get; set; }
}
