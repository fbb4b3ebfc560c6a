/*
 * Carries the credentials posted by the login form. UserName and Password are required by
 * validation, RememberMe is optional, and display labels come from the localized resources.
 */
namespace Seagull.Web.BarTender
{
  using System.Web;
  using System.Web.Mvc;
  using System.Web.Mvc.Ajax;
  using System.ComponentModel.DataAnnotations;
  using Seagull.Web.BarTender.Properties;

  public class LoginModel
  {
    [Required]
    [Display(Name = "UserName", ResourceType = typeof(Resources))]
    public string UserName { get; set; }

    [Required]
    [DataType(DataType.Password)]
    [Display(Name = "Password", ResourceType = typeof(Resources))]
    public string Password { get; set; }

    /// <summary>
    /// Has no Required attribute, so a form that omits it binds as false.
    /// </summary>
    [Display(Name = "RememberMe", ResourceType = typeof(Resources))]
    public bool RememberMe { get; set; }
  }
}
