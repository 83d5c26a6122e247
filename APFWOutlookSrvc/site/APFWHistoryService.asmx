<%@ WebService Language="C#" Class="APFWHistoryService" %>
