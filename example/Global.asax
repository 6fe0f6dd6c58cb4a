<%@ Application Inherits="privilix.stg.api.foundation.ExtendableHttpApplication" Language="C#" %>
