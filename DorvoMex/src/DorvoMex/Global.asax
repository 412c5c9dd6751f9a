<%@ Application Codebehind="Global.asax.cs" Inherits="DorvoMex.WebApiApplication" Language="C#" %>
