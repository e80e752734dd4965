/*
 * Fetches the calendar items in a date range for one user from an Exchange Web Services endpoint.
 * GetCalendarItems builds an HTTPS client that signs in with the user's name and password. It sets
 * up a calendar view capped at 100 entries and passes the client and view to FindCalendarItems.
 * That method sends a shallow FindItem on the calendar folder and unpacks the first response
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Exchange365WS;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;

public class ExchangeCalendarService
{
    public static IEnumerable<CalendarItemType> GetCalendarItems(string username,
                                                                 string password,
                                                                 DateTime from,
                                                                 DateTime to)
    {
        // The endpoint is the setting EWS_URL, else the hosted Office 365 EWS service.
        var url = new Uri(Environment.GetEnvironmentVariable("EWS_URL") ?? "https://smtp.office365.com/EWS/Exchange.asmx");

        // Transport mode needs an HTTPS URL, and the name and password travel in the HTTP Basic
        // authorization header.
        var binding = new BasicHttpBinding();
        binding.Security.Mode = BasicHttpSecurityMode.Transport;
        binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
        var address = new EndpointAddress(url);

        var client = new ExchangeServicePortTypeClient(binding, address);

        client.ClientCredentials.UserName.UserName = username;
        client.ClientCredentials.UserName.Password = password;

        var calendarView = new CalendarViewType()
        {
            StartDate = from,
            EndDate = to

        };

        // At most 100 items come back for the range. The Specified flag must be true, or the
        // serializer leaves the limit out of the request.
        calendarView.MaxEntriesReturned = 100;
        calendarView.MaxEntriesReturnedSpecified = true;

        // The client is closed after the request, or aborted when the request fails.
        try
        {
            var items = FindCalendarItems(client, calendarView);
            client.Close();
            return items;
        }
        catch
        {
            client.Abort();
            throw;
        }
    }

    private static IEnumerable<CalendarItemType> FindCalendarItems(ExchangeServicePortTypeClient client,
                                                                   CalendarViewType calendarView)
    {
        var findItemType = new FindItemType();
        findItemType.Traversal = ItemQueryTraversalType.Shallow;

        var responseShape = new ItemResponseShapeType();
        responseShape.BaseShape = DefaultShapeNamesType.Default;
        findItemType.ItemShape = responseShape;

        // The distinguished calendar folder is the calendar of the signed-in mailbox, so no folder
        // id has to be looked up first.
        findItemType.ParentFolderIds = new DistinguishedFolderIdType[] {new DistinguishedFolderIdType()};
        ((DistinguishedFolderIdType) findItemType.ParentFolderIds[0]).Id = DistinguishedFolderIdNameType.calendar;
        findItemType.Item = calendarView;

        var findResults = client.FindItem(new FindItemRequest(null, null, null, null,
            DateTimePrecisionType.Seconds, null, findItemType));

        // Only the first response message is checked. Any class other than Success becomes an
        // exception whose text is "ResponseCode: MessageText".
        if (findResults.FindItemResponse1.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
            throw new Exception(string.Format("{0}: {1}"
                , findResults.FindItemResponse1.ResponseMessages.Items[0].ResponseCode,
                findResults.FindItemResponse1.ResponseMessages.Items[0].MessageText));

        var folder = (ArrayOfRealItemsType) ((FindItemResponseMessageType) findResults.FindItemResponse1
            .ResponseMessages.Items[0]).RootFolder.Item;

        // When the range holds no items, Items is null, and the method returns an empty array
        // instead of null.
        if (folder.Items == null)
            return new CalendarItemType[0];

        // Cast is deferred, so each item is converted only when the caller enumerates the result.
        // A non-calendar item would throw InvalidCastException at that point, not here.
        return folder.Items.Cast<CalendarItemType>();
    }
}
