<%@ Application Codebehind="Global.asax.cs" Inherits="TVTUploader.MvcApplication" Language="C#" %>
