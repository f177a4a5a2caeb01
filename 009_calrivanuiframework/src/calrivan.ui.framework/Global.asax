<%@ Application Codebehind="Global.asax.cs" Inherits="calrivan.ui.framework.Global" Language="C#" %>
