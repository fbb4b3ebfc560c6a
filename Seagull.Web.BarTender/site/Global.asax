<%@ Application Codebehind="Global.asax.cs" Inherits="Seagull.Web.BarTender.MvcApplication" Language="C#" %>
