/*
 * Answers DNS questions from data the service holds in memory: ZoneCache maps names and type-keyed
 * names to RecordGroup objects, while requestLog and bannedClients are sorted lists searched by
 * FindIndex. FindAnswers climbs the domain tree through FindCacheEntry, then tries exact records,
 * wildcard records and a separate expiring entry, and reports the result only through query.State.
 * FindView matches the client's IPv4 address against the subnets in nodeList to pick query.ViewId.
 * SendPacket writes query.Reply back to the client and adds a two-byte length prefix for TCP.
 * Expired entries are removed from the shared collections when a lookup meets them, so lookups
 * also change state.
 */
using System;
using System.Net.Sockets;
using System.Collections;
using System.ServiceProcess;

namespace WinMyDNS
{
public partial class DnsSyncService: ServiceBase
{

/// <summary>
/// Binary search over a list kept in ascending order under string.CompareTo, which is
/// culture-aware, so the list must be sorted with the same comparison or matches are missed. An
/// empty list returns -1 at once, since upper starts at -1.
/// </summary>
public int FindIndex(ArrayList array,string value)
{
	/*  Performs a binary (fast) search of a sorted array.
	    An entry that starts with the search key also counts as a match.
	    Arguments:
	    	array: the array to search
	    	value: value to search `array` for
	    Returns: the index of `value` in `array`, or -1
	*/
	int lower=0;	// lower and upper limits of
	int upper=array.Count-1;  // the search
	// The search key is the value with a decoded suffix appended. Both exact equality and an entry
	// that begins with this key count as hits.
	string value2=value+ResourceStrings.DecodeText("",653076953);
	while (lower<=upper)
	{
	   // The midpoint rounds down: with lower=0 and upper=5 the first probe is index 2.
	   int idx=(lower+upper)/2; // midpoint of test
	   string value1=array[idx].ToString();
	   int rv=value1.CompareTo(value2);
	   if (rv>0)
	   {
		   // An entry made of the key followed by more characters compares greater than the key,
		   // which is why the prefix test sits only in the rv>0 branch.
		   if (value1.IndexOf(value2)==0)	// entry starts with the key
			   return(idx);
		   upper=idx-1;
	   }
	   else
	   {
		   if (rv==0)
			   return(idx);
		   lower=idx+1;
	   }
	}// end while
	return(-1);
}//end function FindIndex


private RecordGroup FindCacheEntry(string domain)
{
	/* Looks `domain` up in the cache. If it is not there, the
	   leftmost label is stripped and the parent domain is tried.
	*/
	RecordGroup entry = (RecordGroup)ZoneCache[domain];
	if (entry != null)
	{
		logger.WriteToLogFile(ResourceStrings.DecodeText("",1055655651) + domain + ResourceStrings.DecodeText("",2690051));
		return(entry);
	}

	logger.WriteToLogFile(ResourceStrings.DecodeText("",931121091) + domain + ResourceStrings.DecodeText("",767648695));
	// A name with no dot left is the last candidate, and returning null here ends the climb.
	if (domain.IndexOf('.') > -1)
		return(FindCacheEntry(domain.Substring(domain.IndexOf('.') + 1)));

	return(null);
}//end function FindCacheEntry


/// <summary>
/// Runs FindView for its effect on query.ViewId and discards the text report that FindView builds.
/// </summary>
public void ChooseView(ClientQuery query, string config)
{
	FindView(query, config);
}//end function ChooseView


/*
 *  Finds the view for the client's address.
 *
 *  Every configured subnet that contains the client's address is logged; the first
 *  one that is listed in `config` decides the view, otherwise the last match does.
*/
public String FindView(ClientQuery query, string config)
{
		// isMatched switches the report from its opening line to appended lines after the first
		// subnet hit.
		bool isMatched = false;
		// This is the report for a client that matches no subnet; it is replaced wholesale on the
		// first match.
		String replyData = "\r\nQuery " + query.RemoteEndPoint.Address + "\r\n";

		try {
			// Holds the last matching subnet's view, used when no matching view is listed in
			// config.
			int fallbackView = -1;

			// Convert the dotted address into a number
			string[] octets = query.RemoteEndPoint.Address.ToString().Split(new char[] { '.' });
			long clientAddress = Convert.ToInt64(octets[0]) << 24 | Convert.ToInt64(octets[1]) << 16 | Convert.ToInt64(octets[2]) << 8 | Convert.ToInt64(octets[3]);

			for (int zoneIndex = 0; zoneIndex < nodeList.Count; zoneIndex++)
			{
				// nodeList is filled by LoadNodeFile. Both addresses are shifted right by 32 -
				// PrefixLength so only the network bits remain: for a /24 the shift is 8, and
				// 3232235786 >> 8 = 12625921 must equal the network's shifted value. A prefix of 0
				// shifts every bit out, so such an entry matches every client.
				ZoneAuthority zone = (ZoneAuthority)nodeList[zoneIndex];

				// Same network?
				if ((clientAddress >> (32 - zone.PrefixLength)) != (zone.Network >> (32 - zone.PrefixLength)))
					continue;

				// Overwritten on every match, so the fallback ends up as the view of the last
				// subnet reached.
				fallbackView = zone.ViewId;
				logger.WriteToLogFile(ResourceStrings.DecodeText("",718150564) + zone.Address + ResourceStrings.DecodeText("",781958996) + zone.PrefixLength.ToString() + ResourceStrings.DecodeText("",1987790070) + zone.ViewId + ResourceStrings.DecodeText("",770058997));

				if (isMatched)
				{
					replyData = replyData + ResourceStrings.DecodeText("",571437088) + query.RemoteEndPoint.Address + ResourceStrings.DecodeText("",1868357422) + zone.Address + ResourceStrings.DecodeText("",1527756453) + zone.PrefixLength.ToString() + ResourceStrings.DecodeText("",136920922) + zone.ViewId + ResourceStrings.DecodeText("",1114028826);
				}
				else
				{
					isMatched = true;
					replyData = ResourceStrings.DecodeText("",1770884790) + query.RemoteEndPoint.Address + ResourceStrings.DecodeText("",1310318938) + zone.Address + ResourceStrings.DecodeText("",580049708) + zone.PrefixLength.ToString() + ResourceStrings.DecodeText("",1904652942) + zone.ViewId + ResourceStrings.DecodeText("",220188913);
				}

				// The view is accepted only if its id, wrapped in decoded delimiters, occurs in
				// config. The loop then stops, so later subnets are neither logged nor reported.
				if (config.IndexOf(ResourceStrings.DecodeText("",1896486171) + zone.ViewId.ToString() + ResourceStrings.DecodeText("",925279232)) > -1)
				{
					query.ViewId = zone.ViewId;
					break;
				}
			}// end for

			// The fallback applies only while ViewId is still negative and the fallback id is
			// above zero, so a view id of 0 is never used as fallback.
			if (query.ViewId < 0 && fallbackView > 0)
				query.ViewId = fallbackView;

			logger.WriteToLogFile(ResourceStrings.DecodeText("",1685533549) + query.RemoteEndPoint.Address + ResourceStrings.DecodeText("",1598551008) + query.ViewId + ResourceStrings.DecodeText("",331256559) + clientAddress + ResourceStrings.DecodeText("",1379547608));
		} catch (Exception e) {
			// Any failure is logged and turns the report into an error line, including a bad
			// address format, a bad cast from nodeList or a null config. query.ViewId keeps
			// whatever value it had.
			logger.WriteToLogFile("Error in resolve(DNSListenerInfo) -- " + e.Message + ResourceStrings.DecodeText("",880212606));
			replyData = ResourceStrings.DecodeText("",712027498) + query.RemoteEndPoint.Address + ResourceStrings.DecodeText("",1992416033) + e.Message + ResourceStrings.DecodeText("",1953337339);
		}

		return(replyData);
}//end function FindView


/// <summary>
/// Always returns true; the outcome is carried only in query.State and in the records added to
/// query.Answers or query.Authority. Lookups run in this order: closest cached ancestor via
/// FindCacheEntry, the SOA shortcut, exact name, wildcard names, then a type-keyed entry.
/// </summary>
public bool FindAnswers(ClientQuery query, int type, string domain)
{
	/* Answers the query from the cached records of the domain (or of its
	   closest cached parent). Tries exact names first, then wildcard names,
	   then the negative cache.
	*/
	string wildcardName = "";

	RecordGroup group = FindCacheEntry(domain);
	if (group == null)
	{
		// With no ancestor cached, a separate entry is consulted, keyed by a decoded prefix, the
		// type number, a decoded separator and the name. Its LastSeen is treated as an expiry
		// time.
		RecordGroup cached = (RecordGroup)ZoneCache[ResourceStrings.DecodeText("",1324076146) + type + ResourceStrings.DecodeText("",1994541493) + domain];
		if (cached != null)
		{
			// Expired entries are removed here rather than by a sweeper, so the first lookup after
			// expiry clears the entry and still reports NotFound.
			if (cached.LastSeen < DateTime.Now)
			{
				// Expired
				ZoneCache.Remove(ResourceStrings.DecodeText("",797806423) + type + ResourceStrings.DecodeText("",821945909) + domain);
			}
			else
			{
				// Only the first record of the group is checked, so the group must hold at least
				// one entry.
				CacheSettings cachedRecord = (CacheSettings)cached.Entries[0];
				if (cachedRecord.Type == type.ToString() && cachedRecord.Name == domain)
				{
					query.Answers.Add(cachedRecord);
					query.State = QueryState.Answered;
					return(true);
				}
			}
		}
		query.State = QueryState.NotFound;
		return(true);
	}

	// SOA
	if (type == 6)
	{
		// Type 6 (SOA) answers with the group's own record in the authority section, without
		// looking at Entries.
		query.Authority.Add(group.Record);
		query.State = QueryState.Answered;
		return(true);
	}

	// Exact names
	for (int recordIndex = 0; recordIndex < group.Entries.Count; recordIndex++)
	{
		CacheSettings record = (CacheSettings)group.Entries[recordIndex];
		if (record.Type == type.ToString() && record.Name == domain)
		{
			query.Answers.Add(record);
			query.State = QueryState.Answered;
			return(true);
		}
		// For type 1 questions, a record of one further decoded type also answers when its name
		// matches exactly.
		if (type == 1 && record.Type == ResourceStrings.DecodeText("",1637013171) && record.Name == domain)
		{
			query.Answers.Add(record);
			query.State = QueryState.Answered;
			return(true);
		}
	}

	// Wildcard: the leftmost label replaced
	if (domain.IndexOf(ResourceStrings.DecodeText("",1754455056)) > -1)
		wildcardName = ResourceStrings.DecodeText("",412220314) + domain.Substring(domain.IndexOf(ResourceStrings.DecodeText("",1108955156)) + 1);
	else
		wildcardName = ResourceStrings.DecodeText("",1691454374) + domain;

	// wildcardName replaces the leftmost label with a decoded prefix when the name contains a
	// decoded separator; otherwise the prefix goes in front of the whole name. Each candidate is
	// copied first, so renaming it to the queried domain never alters the cached record.
	for (int recordIndex = 0; recordIndex < group.Entries.Count; recordIndex++)
	{
		CacheSettings source = (CacheSettings)group.Entries[recordIndex];
		CacheSettings record = new CacheSettings();
		record.Name = source.Name;
		record.Data = source.Data;
		record.Priority = source.Priority;
		record.Ttl = source.Ttl;
		record.Type = source.Type;

		// Tries the decoded prefix directly in front of the full name, then the same for the extra
		// type on type 1, then the sibling-level wildcard. The first hit in entry order wins, and
		// the answer carries the queried name instead of the stored pattern.
		if (record.Type == type.ToString() && record.Name == ResourceStrings.DecodeText("",1750001486) + domain)
		{
			record.Name = domain;
			query.Answers.Add(record);
			query.State = QueryState.Answered;
			return(true);
		}
		if (type == 1 && record.Type == ResourceStrings.DecodeText("",66679782) && record.Name == ResourceStrings.DecodeText("",1751824896) + domain)
		{
			record.Name = domain;
			query.Answers.Add(record);
			query.State = QueryState.Answered;
			return(true);
		}
		if (record.Type == type.ToString() && record.Name == wildcardName)
		{
			record.Name = domain;
			query.Answers.Add(record);
			query.State = QueryState.Answered;
			return(true);
		}
		if (type == 1 && record.Type == ResourceStrings.DecodeText("",192668385) && record.Name == wildcardName)
		{
			record.Name = domain;
			query.Answers.Add(record);
			query.State = QueryState.Answered;
			return(true);
		}
	}

	// Last resort when the closest ancestor exists but holds no match: the same type-keyed entry
	// as above, with the same expiry handling.
	RecordGroup negative = (RecordGroup)ZoneCache[ResourceStrings.DecodeText("",192641570) + type + ResourceStrings.DecodeText("",2121127179) + domain];
	if (negative != null)
	{
		if (negative.LastSeen < DateTime.Now)
		{
			// Expired
			ZoneCache.Remove(ResourceStrings.DecodeText("",567754337) + type + ResourceStrings.DecodeText("",1888949343) + domain);
		}
		else
		{
			CacheSettings negativeRecord = (CacheSettings)negative.Entries[0];
			if (negativeRecord.Type == type.ToString() && negativeRecord.Name == domain)
			{
				query.Answers.Add(negativeRecord);
				query.State = QueryState.Answered;
				return(true);
			}
		}
	}

	query.State = QueryState.NotFound;
	return(true);
}//end function FindAnswers


/// <summary>
/// Checks requestLog for type, a decoded separator and the name. For a type 1 question it also
/// checks the name under a decoded prefix. A hit on either marks the query Answered. Always returns
/// true; only query.State reports the outcome.
/// </summary>
public bool TryAnswerFromCache(ClientQuery query, int type, string domain)
{
	/* Checks the listed names: first the name itself, then its
	   parent domain, then the entries that expire.
	*/
	int index = FindIndex(requestLog, type + ResourceStrings.DecodeText("",1247118846) + domain);
	if (index < 0 && type == 1)
		index = FindIndex(requestLog, ResourceStrings.DecodeText("",15555209) + domain);
	if (index > -1)
	{
		query.State = QueryState.Answered;
		return(true);
	}

	// Build the parent domain name
	int labelCount = 0;
	string parentName = "";
	string[] labels = domain.Split(new char[] { '.' });
	// Rebuilds the name with its first label swapped for a decoded constant and the remaining
	// labels joined by a decoded separator. For a.b.c the result is that constant, separator, b,
	// separator, c.
	for (int labelIndex = 0; labelIndex < labels.Length; labelIndex++)
	{
		if (labelCount == 0)
			parentName = ResourceStrings.DecodeText("",339181629);
		else
			parentName = parentName + ResourceStrings.DecodeText("",1090158651) + labels[labelIndex];
		labelCount++;
	}

	// The same two lookups are repeated for the rebuilt name.
	index = FindIndex(requestLog, type + ResourceStrings.DecodeText("",1638096843) + parentName);
	if (index < 0 && type == 1)
		index = FindIndex(requestLog, ResourceStrings.DecodeText("",1349150565) + parentName);
	if (index > -1)
	{
		query.State = QueryState.Answered;
		return(true);
	}

	// bannedClients rows are '|'-separated with an expiry date in field 5, and a found row is
	// dropped once that date has passed. A row with fewer than six fields, or an unparsable date,
	// throws out of this method.
	index = FindIndex(bannedClients, type + ResourceStrings.DecodeText("",1463505628) + domain);
	if (index > -1)
	{
		string[] fields = bannedClients[index].ToString().Split(new char[] { '|' });
		if (Convert.ToDateTime(fields[5]) < DateTime.Now)
		{
			// Expired
			bannedClients.RemoveAt(index);
			// Resetting index makes an expired row count as not found.
			index = -1;
		}
	}

	if (index >= 0)
		query.State = QueryState.Answered;
	else
		query.State = QueryState.NotFound;
	return(true);
}//end function TryAnswerFromCache


/// <summary>
/// For TCP, Reply must have room for ReplyLength + 2 bytes, because the payload is moved two places
/// right within the same buffer.
/// </summary>
public void SendPacket(ClientQuery query)
{
	/*
	 *  Sends a packet to the client.
	 *
	 *  UDP replies go out on the listening socket; TCP replies get a two byte length prefix.
	 */

	   if (LocalDomain==ResourceStrings.DecodeText("",1485473525)) HandleDatagram(query.Reply,query.RemoteEndPoint);

       // TCP replies are length-prefixed, and the socket is closed afterwards whether or not the
       // send worked, so each TCP connection carries exactly one answer.
       if (query.IsTcp) {
           logger.WriteToLogFile("Sent packet to " + query.RemoteEndPoint.Address + "@" + query.RemoteEndPoint.Port + ResourceStrings.DecodeText("",115658892));

		   try {
			   int packetLength = query.ReplyLength;
			   // Copies from the last byte backwards so that no byte is overwritten before it has
			   // been moved.
			   for (int offset=packetLength-1; offset>-1 ; offset--)
				   query.Reply[offset+2] = query.Reply[offset];

			   // The length is written in network byte order: 300 bytes gives 0x01 then 0x2C.
			   query.Reply[0] = (byte)(packetLength >> 8);
			   query.Reply[1] = (byte)(packetLength);
			   query.ReplyLength=query.ReplyLength+2;

			   query.TcpSocket.SendTo(query.Reply,query.ReplyLength,SocketFlags.None,query.RemoteEndPoint);
		   } catch (Exception ex) {
			   logger.WriteToLogFile("Error sending TCP reply to " + query.RemoteEndPoint.Address + "@" + query.RemoteEndPoint.Port + ": " + ex.Message);
		   } finally {
			   query.TcpSocket.Close();
		   }
       } else {
		   logger.WriteToLogFile("Sending response to "+query.RemoteEndPoint.Address+"@"+query.RemoteEndPoint.Port+ResourceStrings.DecodeText("",911629798));

		   // Uses the UDP socket that query.SocketIndex picks from the array StartListening fills.
		   // A failed send is not caught here and reaches the caller.
		   Socket udpSock = UdpSockets[query.SocketIndex];
		   udpSock.SendTo(query.Reply,query.ReplyLength,SocketFlags.None,query.RemoteEndPoint);
       } // end TCP vs. UDP
}//end public function SendPacket

}//end class DnsSyncService
}//end namespace
