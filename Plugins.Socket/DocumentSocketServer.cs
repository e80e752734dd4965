/*
 * Keeps the latest browser message per process in two static LRU caches with a shared expiration,
 * and turns a cached message into a DocumentInfo on request. The constructor reads the port and
 * timings from Constants, creates the caches, calls Start, and then calls Start again on every
 * timer tick. GetDocument and IsPrivate both go through Get, so the caches must exist, meaning an
 * instance has been constructed, before either is called.
 */
using System.Timers;
using WebSocketSharp.Server;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using WebSocketSharp;
using Plugins.Socket;
using Timer = System.Timers.Timer;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Shared;

namespace Plugins.Socket;

public partial class DocumentSocketServer
{
    /// <summary>
    /// Filled by DocumentExtension.OnMessage. Each constructor call replaces both caches with new
    /// ones.
    /// </summary>
    public static LruCache<int?, BrowserMessage> DocumentCacheById { get; private set; }
    public static LruCache<string, BrowserMessage> DocumentCacheByProcessName { get; private set; }

    private int _port;
    private WebSocketServer _server;

    public DocumentSocketServer()
    {
        _port = Constants.GetInt(2);

        // The expiration in minutes comes from double constant 0. The timer interval below, in
        // milliseconds, comes from double constant 1, and AutoReset makes the timer fire
        // repeatedly.
        TimeSpan? defaultExpiration = TimeSpan.FromMinutes(Constants.GetDouble(0));
        DocumentCacheByProcessName = new LruCache<string, BrowserMessage>(defaultExpiration: defaultExpiration);
        DocumentCacheById = new LruCache<int?, BrowserMessage>(defaultExpiration: defaultExpiration);

        Start();

        var timer = new Timer { AutoReset = true, Interval = Constants.GetDouble(1) };
        timer.Elapsed += OnTimerElapsed;
        timer.Start();
    }

    public static DocumentInfo GetDocument(
        string processName,
        int? processId)
    {
        var document = Get(processName, processId);
        return document == null ? null : ToDocument(document);
    }

    private static DocumentInfo ToDocument(
        BrowserMessage instance)
    {
        // A message without a type is treated as a URL document. TryUrlDocument fills in the type
        // and the document, then recurses once.
        if (instance.DocumentType == null)
        {
            return TryUrlDocument(instance);
        }

        var documentType = instance.DocumentType;

        // An explicit name wins. Otherwise the name is derived from the raw document, and a null
        // result means no document is reported.
        var documentName = instance.DocumentName ?? ExtractDocument(instance.Document, documentType);
        if (documentName == null)
        {
            return null;
        }

        var documentGroupName = instance.DocumentGroup ?? ExtractGroup(documentName, documentType);

        return new DocumentInfo
        {
            DocumentGroupName = documentGroupName,
            DocumentName = documentName,
            DocumentType = documentType,
            Title = instance.Title
        };
    }

    /// <summary>
    /// Maps browser process names to one shared key, so a message sent under that key matches any
    /// of these browsers. Lookups use the lowercased process name, so a key only matches if it is
    /// lowercase itself.
    /// </summary>
    public static Dictionary<string, string> _mapProcessNames = new ()
    {
        [Strings.BrowserIexplore] = Strings.Browser,
        [Strings.BrowserChrome] = Strings.Browser,
        [Strings.BrowserFirefox] = Strings.Browser,
        [Strings.BrowserEdge] = Strings.Browser,
        [Strings.BrowserEdgeLegacy] = Strings.Browser,
    };

    private static DocumentInfo TryUrlDocument(BrowserMessage instance)
    {
        // Setting DocumentType to a non-null value ends the recursion after one step. The message
        // object passed in is changed.
        instance.Document = instance.Url;
        instance.DocumentType = Strings.TypeUrl;
        return ToDocument(instance);
    }

    private static string ExtractDocument(string document, string documentType)
    {
        if (documentType != Strings.Link)
        {
            return document;
        }
        var uri = UrlHelper.ExtractUrl(document);
        if (uri == null)
        {
            return null;
        }

        return uri.ToString();
    }

    private static string ExtractGroup(
        string documentName,
        string documentType)
    {
        string documentGroupName;

        // A Site document gets the host of its extracted URL, or null if none is found. A File
        // document named C:\docs\a.txt gets the group C:\docs. Any other type uses the name
        // itself.
        if (documentType == Strings.Site)
        {
            var uri = UrlHelper.ExtractUrl(documentName);
            if (uri == null)
            {
                return null;
            }

            documentGroupName = uri.Host;
        }
        else if (documentType == Strings.File)
        {
            documentGroupName = Path.GetDirectoryName(documentName);
        }
        else
        {
            documentGroupName = documentName;
        }

        return documentGroupName;
    }

    public static bool? IsPrivate(
        string processName,
        int? processId)
    {
        var message = Get(processName, processId);
        // Returns null when nothing is cached for the process or the message has no IsPrivate
        // value.
        return message?.IsPrivate;
    }

    private static BrowserMessage? Get(
        string processName,
        int? processId)
    {
        // The id cache wins even when both caches hold a message.
        var message = DocumentCacheById.GetValueOrDefault(processId);
        if (message == null)
        {
            // A mapped browser name becomes the shared key. Any other name is looked up in its own
            // lowercased form.
            var key = _mapProcessNames.GetValueOrDefault(processName.ToLower())?.ToLower() ?? processName.ToLower();
            message = DocumentCacheByProcessName.GetValueOrDefault(key);
        }

        return message;
    }

    private void OnTimerElapsed(
        object sender,
        ElapsedEventArgs e)
    {
        Start();
    }
}
