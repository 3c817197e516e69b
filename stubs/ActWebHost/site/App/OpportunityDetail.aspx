<%@ Page Language="C#" Inherits="ActWebHost.OpportunityDetail" %>
<%-- Host stand-in: the opportunity detail view with the session's plug-in menu (rendered by its class). --%>
