<%@ Application Language="C#" Inherits="ActWebHost.HostApplication" %>
<%-- Host stand-in: the application class signs a user in and calls the plug-ins' Init when a session starts. --%>
