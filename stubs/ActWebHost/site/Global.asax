<%@ Application Language="C#" Inherits="ActWebHost.HostApplication" %>
