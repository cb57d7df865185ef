/*
 * Builds the DAV:response element for one resource URL in a WebDAV multistatus reply, creating
 * every node through the caller's XML document and returning it for the caller to attach. The
 * three read builders write an href and then up to three propstat groups: properties read
 * successfully under 200 OK, properties refused or unreadable under 403 Forbidden, and the
 * NotFound names under 404 Not Found. The PROPFIND builder also handles CardDAV/CalDAV data
 * properties, report filters passed in Param, and calendar expansion over several instances. The
 * PROPPATCH builder saves the old values, applies writes and then removals, and writes the saved
 * values back if any step fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SBTypes;
using SBUtils;
using SBStrUtils;
using SBConstants;
using SBStringList;
using SBX509;
using SBVCard;
using SBXMLCore;
using SBXMLUtils;
using SBWebDAVCommon;
using SBWebDAVServer;

namespace SBWebDAVServer
{
	public partial class TElWebDAVServer : TSBDisposableBase
	{
		/// <summary>
		/// Builds the PROPFIND or REPORT response for URL and returns null when a report filter
		/// rejects the resource or extended data cannot be read. A negative Privileges turns the
		/// ACL checks off. With WithValues false only empty property elements are emitted, so no
		/// values are read. With CheckExistence true, a resource that is missing or reported as new
		/// gets an href plus 404 status instead of properties.
		/// </summary>
		TElXMLDOMElement
			BuildPropFindResponse(
			TElXMLDOMDocument Doc,
			string URL,
			int Privileges,
			ArrayList List,
			ArrayList NotFound,
			bool WithValues,
			bool CheckExistence,
			object Param
			)
		{
			TElXMLDOMElement result = default(TElXMLDOMElement);
			ArrayList PropList = default(ArrayList);
			TElWebDAVProperty Prop = default(TElWebDAVProperty);
			TElWebDAVPropertyInfo pi = default(TElWebDAVPropertyInfo);
			TElXMLDOMElement ResponseElem = default(TElXMLDOMElement);
			TElXMLDOMElement PropstatElem = default(TElXMLDOMElement);
			TElXMLDOMElement TmpElem2 = default(TElXMLDOMElement);

			string PropValue = null;
			bool Err = false;
			bool isnew = false;
			int i;
			int address_index;
			int j;
			int rcnt;
			bool isExpandRequest;
			TElVCalendar ExpandCalendar = null;
			Err = false;
			// Expansion needs all of these: Param is a calendar request, it carries an Expand
			// spec, and an expand callback is assigned. If any is missing, the resource is handled
			// as a single instance.
			isExpandRequest = (Param != null) && (Param is TElWebDAVCalendarRequest) && (((TElWebDAVCalendarRequest)(Param)).Expand != null) && (CalDAVOptions.FOnExpandCalendar != null);
			if (isExpandRequest)
			{
				// rcnt is the number of passes. Each pass asks the callback for instance j of
				// rcnt.
				rcnt = CalDAVOptions.MaxRecurrenceInstances;
				// With true, ReadExtendedData returns the base calendar to expand. If it sets Err,
				// the method returns before any element is built, so the result is null.
				ExpandCalendar = ReadExtendedData(Doc, URL, Param, true, ref Err);
				if (Err)
				{
					return result;
				}
			}
			else
			{
				rcnt = 1;
			}

			// The loop runs j from 0 to rcnt - 1 (for example rcnt 3 gives passes 0, 1, 2). If
			// MaxRecurrenceInstances is 0 or less, no pass runs and null is returned.
			int hxtmp2_max = rcnt - 1;
			j = 0;
			if (j <= hxtmp2_max) {
				hxtmp2_max++;
				do {
					// Each pass gets a fresh list of refused properties, which is freed in the
					// finally below.
					PropList = new ArrayList();
					try
					{
						// result is reassigned on every pass, so the element returned is the one
						// built by the final pass that completes.
						result = Doc.CreateElementNS("DAV:", AppendPrefix("DAV:", "response"));
						Err = false;

						ResponseElem = Doc.CreateElement(AppendPrefix("DAV:", "href"));
						ResponseElem.TextContent = SBWebDAVCommon.__Global.URLEncodeEx(URL);
						result.AppendChild(ResponseElem);
						// The ternary gives 404 when ResourceExists is false, and also when it is
						// true but sets isnew. Expansion requests skip this check entirely.
						if ((CheckExistence && !isExpandRequest) && (ResourceExists(URL, ref isnew) ? isnew : true))
						{
							ResponseElem = Doc.CreateElement(AppendPrefix("DAV:", "status"));
							ResponseElem.TextContent = "HTTP/1.1 404 Resource Not Found";
							result.AppendChild(ResponseElem);
							// This break leaves the outer pass loop and not only the if. The
							// finally still runs, and since Err is false the 404 element is kept
							// and returned.
							break;
						}
						else
						{
							ResponseElem = Doc.CreateElement(AppendPrefix("DAV:", "propstat"));
							result.AppendChild(ResponseElem);

							PropstatElem = Doc.CreateElement(AppendPrefix("DAV:", "prop"));
							ResponseElem.AppendChild(PropstatElem);
							address_index = -1;

							int i_max_0 = List.Count - 1;
							i = 0;
							if (i <= i_max_0) {
								i_max_0++;
								do {
									Prop = (TElWebDAVProperty)(List[i]);
									// Only address-data in the CardDAV namespace and calendar-data
									// in the CalDAV namespace match. If several match,
									// address_index keeps the last one, and only that index is
									// skipped in the second loop.
									if ((SBStrUtils.__Global.StringEquals(Prop.NS, "urn:ietf:params:xml:ns:carddav") && SBStrUtils.__Global.StringEquals(Prop.Name, "address-data")) || (SBStrUtils.__Global.StringEquals(Prop.NS, "urn:ietf:params:xml:ns:caldav") && SBStrUtils.__Global.StringEquals(Prop.Name, "calendar-data")))
									{
										address_index = i;
										TmpElem2 = Doc.CreateElementNS(Prop.NS, AppendPrefix(Prop.NS, Prop.Name));
										PropstatElem.AppendChild(TmpElem2);
										if (WithValues)
										{
											if (isExpandRequest)
											{
												TElVCalendar PassCalendar;
												// The callback gets the base calendar, the Expand
												// spec, this pass's index and the total count. The
												// calendar it returns is serialised as text and
												// freed here, whatever SaveToString does.
												PassCalendar = CalDAVOptions.FOnExpandCalendar(this, URL, ExpandCalendar, ((TElWebDAVCalendarRequest)(Param)).Expand, j, rcnt);
												try
												{
													TmpElem2.TextContent = PassCalendar.SaveToString();
												}
												finally
												{
													object hxobj3 = PassCalendar;
													SBUtils.__Global.FreeAndNil(ref hxobj3);
													PassCalendar = (TElVCalendar)(hxobj3);
												}
											}
											else
											{
												Prop.Read(URL, ref PropValue, TmpElem2, Param);
												// Param is cast to TElWebDAVExtendedRequest here, so
												// any non-null Param must be one. A false
												// EvaluationResult means the filter rejected the
												// resource. Err ends both loops, and the finally
												// frees result, so null is returned.
												if ((Param != null) && (!(((TElWebDAVExtendedRequest)(Param)).EvaluationResult)))
												{
													Err = true;
													break;
												}
											}
										}
									}
									i++;
								} while (i != i_max_0);
							}

							// This catches the break from the inner loop above, which alone would
							// only leave the property scan.
							if (Err)
							{
								break;
							}

							// When no data property was requested, the filter in Param still has
							// to be evaluated. ReadExtendedData with false does that and reports
							// rejection through Err.
							if ((address_index < 0) && (Param != null))
							{
								ReadExtendedData(Doc, URL, Param, false, ref Err);
								if (Err)
								{
									break;
								}
							}

							int i_max_1 = List.Count - 1;
							i = 0;
							if (i <= i_max_1) {
								i_max_1++;
								do {
									// The data property was already emitted and read in the first
									// loop, so it is not added twice.
									if ((address_index >= 0) && (address_index == i))
									{
									}
									else
									{
										Prop = (TElWebDAVProperty)(List[i]);

										TmpElem2 = Doc.CreateElementNS(Prop.NS, AppendPrefix(Prop.NS, Prop.Name));
										PropstatElem.AppendChild(TmpElem2);
										if (WithValues)
										{
											// A non-negative Privileges is a bit set.
											// current-user-privilege-set needs bit 64 and acl
											// needs bit 32. For example, Privileges 32 returns acl
											// normally but moves current-user-privilege-set to the
											// 403 group, while -1 skips both checks.
											if ((Privileges >= 0) && SBStrUtils.__Global.StringEquals(Prop.NS, "DAV:") && (SBStrUtils.__Global.StringEquals(Prop.Name, "current-user-privilege-set") && (!((Privileges & 64) == 64))))
											{
												PropList.Add(Prop);
												// The element was appended before the check, so it
												// is removed again to keep the 200 group free of
												// refused names.
												PropstatElem.RemoveChild(TmpElem2);
											}
											else if ((Privileges >= 0) && SBStrUtils.__Global.StringEquals(Prop.NS, "DAV:") && (SBStrUtils.__Global.StringEquals(Prop.Name, "acl") && (!((Privileges & 32) == 32))))
											{
												PropList.Add(Prop);
												PropstatElem.RemoveChild(TmpElem2);
											}
											else if (!(Prop.Read(URL, ref PropValue, TmpElem2, Param)))
											{
												PropList.Add(Prop);
												PropstatElem.RemoveChild(TmpElem2);
											}
											else
											{
												// For AsXML properties, Read is handed TmpElem2 and
												// nothing more is added here. Otherwise displayname
												// is added as escaped text, and every other value is
												// parsed as markup through InnerXML.
												if (!(Prop.AsXML))
												{
													if (SBStrUtils.__Global.StringEquals(Prop.NS, "DAV:") && SBStrUtils.__Global.StringEquals(Prop.Name, "displayname"))
													{
														SBXMLUtils.__Global.AddTextToXMLElement(PropValue, TmpElem2);
													}
													else
													{
														TmpElem2.InnerXML = PropValue;
													}
												}
											}
										}
									}
									i++;
								} while (i != i_max_1);
							}

							// The 200 status is appended even when every property was moved to
							// another group, leaving an empty prop element.
							PropstatElem = Doc.CreateElement(AppendPrefix("DAV:", "status"));
							PropstatElem.InnerXML = "HTTP/1.1 200 OK";
							ResponseElem.AppendChild(PropstatElem);

							// The 403 group lists names only, with no values.
							if (PropList.Count > 0)
							{
								ResponseElem = Doc.CreateElement(AppendPrefix("DAV:", "propstat"));
								result.AppendChild(ResponseElem);

								PropstatElem = Doc.CreateElement(AppendPrefix("DAV:", "prop"));
								ResponseElem.AppendChild(PropstatElem);

								int i_max_2 = PropList.Count - 1;
								i = 0;
								if (i <= i_max_2) {
									i_max_2++;
									do {
										Prop = (TElWebDAVProperty)(PropList[i]);

										TmpElem2 = Doc.CreateElementNS(Prop.NS, AppendPrefix(Prop.NS, Prop.Name));
										PropstatElem.AppendChild(TmpElem2);
										i++;
									} while (i != i_max_2);
								}
								PropstatElem = Doc.CreateElement(AppendPrefix("DAV:", "status"));
								PropstatElem.InnerXML = "HTTP/1.1 403 Forbidden";
								ResponseElem.AppendChild(PropstatElem);
							}

							// NotFound holds property infos rather than properties, and only their
							// namespace and name are written.
							if (((NotFound != null) && (NotFound.Count > 0)))
							{
								ResponseElem = Doc.CreateElement(AppendPrefix("DAV:", "propstat"));
								result.AppendChild(ResponseElem);

								PropstatElem = Doc.CreateElement(AppendPrefix("DAV:", "prop"));
								ResponseElem.AppendChild(PropstatElem);

								int i_max_3 = NotFound.Count - 1;
								i = 0;
								if (i <= i_max_3) {
									i_max_3++;
									do {
										pi = (TElWebDAVPropertyInfo)(NotFound[i]);

										TmpElem2 = Doc.CreateElementNS(pi.NS, AppendPrefix(pi.NS, pi.Name));
										PropstatElem.AppendChild(TmpElem2);
										i++;
									} while (i != i_max_3);
								}
								PropstatElem = Doc.CreateElement(AppendPrefix("DAV:", "status"));
								PropstatElem.InnerXML = "HTTP/1.1 404 Not Found";
								ResponseElem.AppendChild(PropstatElem);
							}
						}
					}
					finally
					{
						object hxobj4 = PropList;
						SBUtils.__Global.FreeAndNil(ref hxobj4);
						PropList = (ArrayList)(hxobj4);
						// On a filter or read failure, the partly built element is freed so the
						// caller receives null.
						if (Err)
						{
							object hxobj5 = result;
							SBUtils.__Global.FreeAndNil(ref hxobj5);
							result = (TElXMLDOMElement)(hxobj5);
						}
					} // finally
					j++;
				} while (j != hxtmp2_max);
			}
			return result;
		} // !BuildPropFindResponse
		
		/// <summary>
		/// Produces properties to be featured in a response to a Proppatch request
		/// </summary>
		/// <param name="Doc">XML document</param>
		/// <param name="URL">Resource URL</param>
		/// <param name="List">List of required properties</param>
		/// <param name="NewValues">New values of the properties</param>
		/// <param name="NotFound">List of properties intended to be changed but not found in a document</param>
		/// <returns>Properties to be featured in a response to a Proppatch request</returns>
		TElXMLDOMElement
			BuildPropPatchResponse(
			TElXMLDOMDocument Doc,
			string URL,
			ArrayList List,
			TElStringList NewValues,
			TSBDisposableObjectList NotFound
			)
		{
			TElXMLDOMElement result = default(TElXMLDOMElement);
			TElWebDAVProperty Prop = default(TElWebDAVProperty);
			TElXMLDOMElement ResponseElem = default(TElXMLDOMElement);
			TElXMLDOMElement PropstatElem = default(TElXMLDOMElement);
			TElXMLDOMElement PropElem = default(TElXMLDOMElement);
			TElXMLDOMElement TmpElem2 = default(TElXMLDOMElement);
			string[] PropValues = null;
			string Val = null;
			int i;
			int Index;
			int j;
			int NewValCount;
			Index = -1;
			// List is ordered with the NewValCount properties to set first, each paired with
			// NewValues at the same index, followed by the properties to remove. NewValCount must
			// not exceed List.Count.
			NewValCount = NewValues.Count;
			// There is one saved-value slot per property in List, and the rollback below reads
			// from these slots.
			SBUtils.__Global.SetLength(ref PropValues, List.Count);
			try
			{
				{
					int hxtmp6_max = List.Count - 1;
					j = 0;
					if (j <= hxtmp6_max) {
						hxtmp6_max++;
						do {
							// Current values are saved before anything changes, so a failure can
							// be rolled back. If a live property's read fails, Index is set and no
							// write or remove is attempted; a dead property not set yet has no value.
							if (!(((TElWebDAVProperty)List[j]).Read(URL, ref Val)))
							{
								Val = null;
								if (((TElWebDAVProperty)List[j]).Live)
								{
									Index = j;
									break;
								}
							}
							PropValues[j] = Val;
							j++;
						} while (j != hxtmp6_max);
					}

					// Writes run only if every live property could be read. The first protected
					// property or failed write stops the phase and records its index.
					int hxtmp7_max = NewValCount - 1;
					j = 0;
					if ((Index == -1) && (j <= hxtmp7_max)) {
						hxtmp7_max++;
						do {
							Prop = (TElWebDAVProperty)(List[j]);
							if ((Prop.Protect) || (!(Prop.Write(URL, NewValues.get_Strings(j)))))
							{
								Index = j;
								break;
							}
							j++;
						} while (j != hxtmp7_max);
					}

					// Removal starts where the writes ended and is also skipped once any earlier
					// step has set Index.
					int hxtmp8_max = List.Count - 1;
					j = NewValCount;
					if ((Index == -1) && (j <= hxtmp8_max)) {
						hxtmp8_max++;
						do {
							Prop = (TElWebDAVProperty)(List[j]);
							if ((Prop.Protect) || (!(((TElWebDAVProperty)(List[j])).Remove(URL))))
							{
								Index = j;
								break;
							}
							j++;
						} while (j != hxtmp8_max);
					}
				}
			}
			finally
			{
				// The response is built in finally, so the rollback below also runs when a Write
				// or Remove throws, though the exception still propagates.
				result = Doc.CreateElementNS("DAV:", AppendPrefix("DAV:", "response"));

				ResponseElem = Doc.CreateElement(AppendPrefix("DAV:", "href"));
				ResponseElem.InnerXML = SBWebDAVCommon.__Global.URLEncodeEx(URL);
				result.AppendChild(ResponseElem);
				// On success each property gets its own propstat with 200 OK, rather than one
				// shared group as in the read builders.
				if (Index == -1)
				{

					int hxtmp9_max = List.Count - 1;
					i = 0;
					if (i <= hxtmp9_max) {
						hxtmp9_max++;
						do {
							PropstatElem = Doc.CreateElement(AppendPrefix("DAV:", "propstat"));
							result.AppendChild(PropstatElem);

							PropElem = Doc.CreateElement(AppendPrefix("DAV:", "prop"));
							PropstatElem.AppendChild(PropElem);

							Prop = (TElWebDAVProperty)(List[i]);
							TmpElem2 = Doc.CreateElementNS(Prop.NS, AppendPrefix(Prop.NS, Prop.Name));
							PropElem.AppendChild(TmpElem2);

							TmpElem2 = Doc.CreateElement(AppendPrefix("DAV:", "status"));
							TmpElem2.InnerXML = "HTTP/1.1 200 OK";
							PropstatElem.AppendChild(TmpElem2);
							i++;
						} while (i != hxtmp9_max);
					}
				}
				else
				{

					// Rollback rewrites every property in List with its saved value, including
					// ones that were removed, but not protected ones (never written). It stops at
					// the first write that fails, and Index is moved to that property.
					int hxtmp10_max = List.Count - 1;
					i = 0;
					if (i <= hxtmp10_max) {
						hxtmp10_max++;
						do {
							if (!((TElWebDAVProperty)(List[i])).Protect && !(((TElWebDAVProperty)(List[i])).Write(URL, PropValues[i])))
							{
								Index = i;
								break;
							}
							i++;
						} while (i != hxtmp10_max);
					}

					int hxtmp11_max = List.Count - 1;
					i = 0;
					if (i <= hxtmp11_max) {
						hxtmp11_max++;
						do {
							PropstatElem = Doc.CreateElement(AppendPrefix("DAV:", "propstat"));
							result.AppendChild(PropstatElem);

							PropElem = Doc.CreateElement(AppendPrefix("DAV:", "prop"));
							PropstatElem.AppendChild(PropElem);

							Prop = (TElWebDAVProperty)(List[i]);
							TmpElem2 = Doc.CreateElementNS(Prop.NS, AppendPrefix(Prop.NS, Prop.Name));
							PropElem.AppendChild(TmpElem2);

							TmpElem2 = Doc.CreateElement(AppendPrefix("DAV:", "status"));
							PropstatElem.AppendChild(TmpElem2);
							// Example with three properties where the write of the second fails:
							// Index is 1, and if the rollback succeeds the statuses are 424, 409,
							// 424. If the second is protected instead, they are 424, 403, 424.
							// Rollback skips protected properties, so an Index it moves always
							// yields 409.
							if (i == Index)
							{
								if (((TElWebDAVProperty)(List[Index])).Protect)
								{
									TmpElem2.InnerXML = "HTTP/1.1 403 Forbidden";
								}
								else
								{
									TmpElem2.InnerXML = "HTTP/1.1 409 Conflict";
								}
							}
							else
							{
								TmpElem2.InnerXML = "HTTP/1.1 424 Failed Dependency";
							}
							i++;
						} while (i != hxtmp11_max);
					}
				}
				if (((NotFound != null) && (NotFound.Count > 0)))
				{

					PropstatElem = Doc.CreateElement(AppendPrefix("DAV:", "propstat"));
					result.AppendChild(PropstatElem);

					PropElem = Doc.CreateElement(AppendPrefix("DAV:", "prop"));
					PropstatElem.AppendChild(PropElem);
					int hxtmp12_max = NotFound.Count - 1;
					i = 0;
					if (i <= hxtmp12_max) {
						hxtmp12_max++;
						do {
							// As in the PROPFIND builders, NotFound entries are property infos.
							TElWebDAVPropertyInfo pi = (TElWebDAVPropertyInfo)(NotFound[i]);
							TmpElem2 = Doc.CreateElementNS(pi.NS, AppendPrefix(pi.NS, pi.Name));
							PropElem.AppendChild(TmpElem2);
							i++;
						} while (i != hxtmp12_max);
					}

					PropElem = Doc.CreateElement(AppendPrefix("DAV:", "status"));
					PropElem.InnerXML = "HTTP/1.1 404 Not Found";
					PropstatElem.AppendChild(PropElem);
				}
				// Saved values are released here on both the success and the rollback path.
				SBUtils.__Global.SetLength(ref PropValues, 0);
				PropValues = null;
				SBUtils.__Global.ReleaseString(ref Val);
			}

			return result;
		} // !BuildPropPatchResponse
		
		/// <summary>
		/// Reads every property in List for URL with no privilege checks, no filter and no
		/// existence check. Properties whose Read fails are also listed under 403 Forbidden, and
		/// the NotFound names are listed under 404.
		/// </summary>
		TElXMLDOMElement
			BuildPropResponse(
			TElXMLDOMDocument Doc,
			string URL,
			ArrayList List,
			ArrayList NotFound
			)
		{
			TElXMLDOMElement result = default(TElXMLDOMElement);
			ArrayList PropList = default(ArrayList);
			TElWebDAVProperty Prop = default(TElWebDAVProperty);
			TElWebDAVPropertyInfo pi = default(TElWebDAVPropertyInfo);
			TElXMLDOMElement ResponseElem = default(TElXMLDOMElement);
			TElXMLDOMElement PropstatElem = default(TElXMLDOMElement);
			TElXMLDOMElement TmpElem2 = default(TElXMLDOMElement);
			string PropValue = null;
			int i;
			PropList = new ArrayList();
			try
			{
				result = Doc.CreateElementNS("DAV:", AppendPrefix("DAV:", "response"));

				ResponseElem = Doc.CreateElement(AppendPrefix("DAV:", "href"));
				ResponseElem.InnerXML = SBWebDAVCommon.__Global.URLEncodeEx(URL);
				result.AppendChild(ResponseElem);

				ResponseElem = Doc.CreateElement(AppendPrefix("DAV:", "propstat"));
				result.AppendChild(ResponseElem);

				PropstatElem = Doc.CreateElement(AppendPrefix("DAV:", "prop"));
				ResponseElem.AppendChild(PropstatElem);

				int hxtmp13_max = List.Count - 1;
				i = 0;
				if (i <= hxtmp13_max) {
					hxtmp13_max++;
					do {
						Prop = (TElWebDAVProperty)(List[i]);
						TmpElem2 = Doc.CreateElementNS(Prop.NS, AppendPrefix(Prop.NS, Prop.Name));
						PropstatElem.AppendChild(TmpElem2);
						// Read gets a null Param here, so no report filter is applied to the
						// value.
						if (!(Prop.Read(URL, ref PropValue, TmpElem2, null)))
						{
							PropList.Add(Prop);
						}
						else
						{
							if (!(Prop.AsXML))
							{
								if (SBStrUtils.__Global.StringEquals(Prop.NS, "DAV:") && SBStrUtils.__Global.StringEquals(Prop.Name, "displayname"))
								{
									SBXMLUtils.__Global.AddTextToXMLElement(PropValue, TmpElem2);
								}
								else
								{
									TmpElem2.InnerXML = PropValue;
								}
							}
						}
						// PropValue is released after each property, before the next Read fills
						// it.
						SBUtils.__Global.ReleaseString(ref PropValue);
						i++;
					} while (i != hxtmp13_max);
				}

				PropstatElem = Doc.CreateElement(AppendPrefix("DAV:", "status"));
				PropstatElem.InnerXML = "HTTP/1.1 200 OK";
				ResponseElem.AppendChild(PropstatElem);

				if (PropList.Count > 0)
				{
					ResponseElem = Doc.CreateElement(AppendPrefix("DAV:", "propstat"));
					result.AppendChild(ResponseElem);

					PropstatElem = Doc.CreateElement(AppendPrefix("DAV:", "prop"));
					ResponseElem.AppendChild(PropstatElem);
					int hxtmp14_max = PropList.Count - 1;
					i = 0;
					if (i <= hxtmp14_max) {
						hxtmp14_max++;
						do {
							Prop = (TElWebDAVProperty)(PropList[i]);
							TmpElem2 = Doc.CreateElementNS(Prop.NS, AppendPrefix(Prop.NS, Prop.Name));
							PropstatElem.AppendChild(TmpElem2);
							i++;
						} while (i != hxtmp14_max);
					}

					PropstatElem = Doc.CreateElement(AppendPrefix("DAV:", "status"));
					PropstatElem.InnerXML = "HTTP/1.1 403 Forbidden";
					ResponseElem.AppendChild(PropstatElem);
				}

				if (((NotFound != null) && (NotFound.Count > 0)))
				{
					ResponseElem = Doc.CreateElement(AppendPrefix("DAV:", "propstat"));
					result.AppendChild(ResponseElem);

					PropstatElem = Doc.CreateElement(AppendPrefix("DAV:", "prop"));
					ResponseElem.AppendChild(PropstatElem);
					int hxtmp15_max = NotFound.Count - 1;
					i = 0;
					if (i <= hxtmp15_max) {
						hxtmp15_max++;
						do {
							pi = (TElWebDAVPropertyInfo)(NotFound[i]);
							TmpElem2 = Doc.CreateElementNS(pi.NS, AppendPrefix(pi.NS, pi.Name));
							PropstatElem.AppendChild(TmpElem2);
							i++;
						} while (i != hxtmp15_max);
					}

					PropstatElem = Doc.CreateElement(AppendPrefix("DAV:", "status"));
					PropstatElem.InnerXML = "HTTP/1.1 404 Not Found";
					ResponseElem.AppendChild(PropstatElem);
				}
			}
			finally
			{
				// Only the list is freed. The returned element belongs to Doc's tree-building and
				// is handed to the caller.
				object hxobj7 = PropList;
				SBUtils.__Global.FreeAndNil(ref hxobj7);
				PropList = (ArrayList)(hxobj7);
			} // finally

			return result;
		} // !BuildPropResponse
		
		/// <summary>
		/// Does the same as the value pass of the PROPFIND builder with no Param: it applies the
		/// acl and current-user-privilege-set checks when Privileges is non-negative and never
		/// returns null.
		/// </summary>
		TElXMLDOMElement
			BuildPropResponseWithPrivileges(
			TElXMLDOMDocument Doc,
			string URL,
			int Privileges,
			ArrayList List,
			ArrayList NotFound
			)
		{
			TElXMLDOMElement result = default(TElXMLDOMElement);
			ArrayList PropList = default(ArrayList);
			TElWebDAVProperty Prop = default(TElWebDAVProperty);
			TElWebDAVPropertyInfo pi = default(TElWebDAVPropertyInfo);
			TElXMLDOMElement ResponseElem = default(TElXMLDOMElement);
			TElXMLDOMElement PropstatElem = default(TElXMLDOMElement);
			TElXMLDOMElement TmpElem2 = default(TElXMLDOMElement);
			string PropValue = null;
			int i;
			PropList = new ArrayList();
			try
			{
				result = Doc.CreateElementNS("DAV:", AppendPrefix("DAV:", "response"));

				ResponseElem = Doc.CreateElement(AppendPrefix("DAV:", "href"));
				ResponseElem.TextContent = SBWebDAVCommon.__Global.URLEncodeEx(URL);
				result.AppendChild(ResponseElem);

				ResponseElem = Doc.CreateElement(AppendPrefix("DAV:", "propstat"));
				result.AppendChild(ResponseElem);

				PropstatElem = Doc.CreateElement(AppendPrefix("DAV:", "prop"));
				ResponseElem.AppendChild(PropstatElem);

				int hxtmp16_max = List.Count - 1;
				i = 0;
				if (i <= hxtmp16_max) {
					hxtmp16_max++;
					do {
						Prop = (TElWebDAVProperty)(List[i]);
						TmpElem2 = Doc.CreateElementNS(Prop.NS, AppendPrefix(Prop.NS, Prop.Name));
						PropstatElem.AppendChild(TmpElem2);
						// Bit 64 gates current-user-privilege-set and bit 32 gates acl. A refused
						// property is removed from the 200 group and named again in the 403 group.
						if ((Privileges >= 0) && SBStrUtils.__Global.StringEquals(Prop.NS, "DAV:") && (SBStrUtils.__Global.StringEquals(Prop.Name, "current-user-privilege-set") && (!((Privileges & 64) == 64))))
						{
							PropList.Add(Prop);
							PropstatElem.RemoveChild(TmpElem2);
						}
						else if ((Privileges >= 0) && SBStrUtils.__Global.StringEquals(Prop.NS, "DAV:") && (SBStrUtils.__Global.StringEquals(Prop.Name, "acl") && (!((Privileges & 32) == 32))))
						{
							PropList.Add(Prop);
							PropstatElem.RemoveChild(TmpElem2);
						}
						else if (!(Prop.Read(URL, ref PropValue, TmpElem2, null)))
						{
							PropList.Add(Prop);
							PropstatElem.RemoveChild(TmpElem2);
						}
						else
						{
							// AsXML properties were filled by Read through TmpElem2, and
							// displayname is escaped as text. All other values are inserted as
							// parsed markup.
							if (!(Prop.AsXML))
							{
								if (SBStrUtils.__Global.StringEquals(Prop.NS, "DAV:") && SBStrUtils.__Global.StringEquals(Prop.Name, "displayname"))
								{
									SBXMLUtils.__Global.AddTextToXMLElement(PropValue, TmpElem2);
								}
								else
								{
									TmpElem2.InnerXML = PropValue;
								}
							}
						}
						i++;
					} while (i != hxtmp16_max);
				}

				// As in the PROPFIND builder, the 200 status is written even if the prop element
				// ended up empty.
				PropstatElem = Doc.CreateElement(AppendPrefix("DAV:", "status"));
				PropstatElem.InnerXML = "HTTP/1.1 200 OK";
				ResponseElem.AppendChild(PropstatElem);

				if (PropList.Count > 0)
				{
					ResponseElem = Doc.CreateElement(AppendPrefix("DAV:", "propstat"));
					result.AppendChild(ResponseElem);

					PropstatElem = Doc.CreateElement(AppendPrefix("DAV:", "prop"));
					ResponseElem.AppendChild(PropstatElem);
					int hxtmp17_max = PropList.Count - 1;
					i = 0;
					if (i <= hxtmp17_max) {
						hxtmp17_max++;
						do {
							Prop = (TElWebDAVProperty)(PropList[i]);
							TmpElem2 = Doc.CreateElementNS(Prop.NS, AppendPrefix(Prop.NS, Prop.Name));
							PropstatElem.AppendChild(TmpElem2);
							i++;
						} while (i != hxtmp17_max);
					}

					PropstatElem = Doc.CreateElement(AppendPrefix("DAV:", "status"));
					PropstatElem.InnerXML = "HTTP/1.1 403 Forbidden";
					ResponseElem.AppendChild(PropstatElem);
				}

				// NotFound may be null or empty, and in either case no 404 group is written.
				if (((NotFound != null) && (NotFound.Count > 0)))
				{
					ResponseElem = Doc.CreateElement(AppendPrefix("DAV:", "propstat"));
					result.AppendChild(ResponseElem);

					PropstatElem = Doc.CreateElement(AppendPrefix("DAV:", "prop"));
					ResponseElem.AppendChild(PropstatElem);
					int hxtmp18_max = NotFound.Count - 1;
					i = 0;
					if (i <= hxtmp18_max) {
						hxtmp18_max++;
						do {
							pi = (TElWebDAVPropertyInfo)(NotFound[i]);
							TmpElem2 = Doc.CreateElementNS(pi.NS, AppendPrefix(pi.NS, pi.Name));
							PropstatElem.AppendChild(TmpElem2);
							i++;
						} while (i != hxtmp18_max);
					}

					PropstatElem = Doc.CreateElement(AppendPrefix("DAV:", "status"));
					PropstatElem.InnerXML = "HTTP/1.1 404 Not Found";
					ResponseElem.AppendChild(PropstatElem);
				}
			}
			finally
			{
				object hxobj8 = PropList;
				SBUtils.__Global.FreeAndNil(ref hxobj8);
				PropList = (ArrayList)(hxobj8);
			} // finally

			return result;
		} // !BuildPropResponseWithPrivileges
	}
}
