<%@ Page Language="C#" Inherits="ActWebHost.OpportunityDetail" %>
