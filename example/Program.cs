using System;
using BrowserKit;

// Opens the page given first, then clicks each further argument as an element id.
var browser = new RobotBrowser();
browser.InitializeWorkingSpace(args[0]);
Console.WriteLine($"title: {browser.GetTitle()}, url: {browser.GetURL()}, loaded: {browser.LoadFinished()}");
foreach (string id in args[1..])
	Console.WriteLine($"click {id}: {browser.ClickElementById(id)}, url: {browser.GetURL()}");
browser.Close();
