using Microsoft.AspNetCore.Razor.Hosting;

// Registers the precompiled views of this folder with MVC's view discovery, each under the path
// of its identifier (Views_Shared_Components_ShowScript_Default.cs carries none; its path is the one its view component uses).
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Home_Information), "mvc.1.0.view", "/Views/Home/Information.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Logging_Index), "mvc.1.0.view", "/Views/Logging/Index.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Kartenterminalhistorie_Index), "mvc.1.0.view", "/Views/Kartenterminalhistorie/Index.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_WireGuard_Index), "mvc.1.0.view", "/Views/WireGuard/Index.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Konfiguration_Index), "mvc.1.0.view", "/Views/Konfiguration/Index.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Shared_Components_ShowScript_Default), "mvc.1.0.view", "/Views/Shared/Components/ShowScript/Default.cshtml")]
