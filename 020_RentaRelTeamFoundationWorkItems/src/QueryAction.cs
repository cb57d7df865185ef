/*
 * Runs the shared work item lookup and reports the results in one of several ways. It can log a
 * one-line summary, every field, or a chosen list of fields for each item. It can also fill a
 * format string with each item's field values and store the concatenated text in a variable. The
 * format string is parsed once into a list of field-name tags, with "{{" as an escaped brace. Each
 * item's values are then substituted for those tags.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Microsoft.TeamFoundation.WorkItemTracking.Client;
using System.Collections.ObjectModel;

using RentaRel.CustomActionApi.Interop;


namespace RentaRel.TeamFoundation.WorkItems
{
	public class QueryAction : BaseWorkItemAction
	{
		protected override void DoExecute(ICustomActionExecuteContext Context)
		{
			IPropertyStore Properties = Context.Properties;
			
			Context.SendLogMessage("Querying for work items...", StatusType.statusNoChange);
			WorkItemCollection query = GetWorkItems(Context);

			bool logSummary = Context.Properties.PropertyAsBoolean["logSummary"];
			bool logDetails = Context.Properties.PropertyAsBoolean["logDetails"];
			bool logSpecific = Context.Properties.PropertyAsBoolean["logSpecificFields"];
			bool writeFormat = Context.Properties.PropertyAsBoolean["logWriteFormat"];

			Array specificDetails = null;

			try
			{
				if (logSpecific)
					specificDetails = Context.ExpandExpression(Context.Properties.PropertyAsString["logFieldNames"], applyReplacements: true).Replace('\n', ',').Split(',');
			}
			catch (Exception e)
			{
				throw new EWorkItemException("Could not expand names of fields to log : " + e.Message);
			}

			string writeVar = null;
			string fmt = null;
			StringBuilder str = null;
			Collection<string> tags = null;

			if (writeFormat)
			{
				try
				{
					writeVar = Context.ExpandExpression(Context.Properties.PropertyAsString["outputVariable"], applyReplacements: true);
				}
				catch (Exception e)
				{
					throw new EWorkItemException("Could not expand variable name : " + e.Message);
				}

				try
				{
					fmt = Context.ExpandExpression(Context.Properties.PropertyAsString["outputFormat"], applyReplacements: true);
				}
				catch (Exception e)
				{
					throw new EWorkItemException("Could not expand format string : " + e.Message);
				}

				// Should be enough space for average case, and we can expand it if required later.
				str = new StringBuilder(fmt.Length * query.Count);
				Context.SendLogMessage("Writing formatted work item data to variable " + writeVar, StatusType.statusNoChange);

				tags = new Collection<string>();
				int tagPos = 0;

				// The loop scans for tags and advances tagPos past each one. For "{Id}-{Title}",
				// the first pass finds "{" at 0, "}" at 3 and the next "{" at 5, which gives the
				// tag "Id" and moves to 4. The second pass finds "{" at 5 and no later "{", which
				// gives "Title" and moves to 12, the string length, so the loop ends.
				while ((tagPos > -1) && (tagPos < fmt.Length - 1))
				{
					tagPos = fmt.IndexOf('{', tagPos);
					int nextTag = tagPos < fmt.Length - 1 ? fmt.IndexOf('{', tagPos + 1) : -1;

					// A "{" immediately followed by another "{" is shortened to a single literal
					// "{". The step past it keeps that brace from being read as a tag start.
					if ((tagPos > -1) && (nextTag == tagPos + 1))
					{
						// This is an escaped tag
						fmt = fmt.Remove(tagPos, 1);
						tagPos++;
					}
					else if (tagPos > -1)
					{
						// This is a real tag
						int closePos = fmt.IndexOf('}', tagPos + 1);
						// A tag is valid only if it has at least one character and its "}" comes
						// before the next "{". An empty "{}" or a "{" with no closing brace before
						// the next one raises the unmatched error.
						if ((closePos > tagPos + 1) && ((nextTag == -1) || (closePos < nextTag)))
						{
							tags.Add(fmt.Substring(tagPos + 1, closePos - tagPos - 1));
							tagPos = closePos + 1;
						}
						else
							throw new EWorkItemException(String.Format("Error : Unmatched {{ found in format string at character {0}", tagPos.ToString()));
					}
				}
			}

			// For each item, the summary takes precedence, then all fields, then the chosen
			// fields. The formatted text is built only when none of the three log options is set.
			if (logSummary || logDetails || logSpecific || writeFormat)
				foreach (WorkItem item in query)
				{
					if (logSummary)
						Context.SendLogMessage(item.Id + " (" + item.State + ") : " + item.Title, StatusType.statusNoChange);
					else if (logDetails || logSpecific)
					{
						Context.SendLogMessage("Id " + item.Id + " (" + item.Title + ")", StatusType.statusNoChange);
						Context.SendLogMessage("*".PadRight(30,'*'), StatusType.statusNoChange);

						if (logDetails)
						{
							foreach (Field f in item.Fields)
								Context.SendLogMessage(f.Name + "=" + f.Value, StatusType.statusNoChange);
						}
						else
						{
							foreach (string fieldName in specificDetails)
							{
								Field f;

								try
								{
									// Names that are not defined as fields are skipped silently
									// instead of failing the action.
									f = item.Fields[fieldName.Trim()];
								}
								catch (FieldDefinitionNotExistException)
								{ continue; }

								if (f != null)
									Context.SendLogMessage(f.Name + "=" + f.Value, StatusType.statusNoChange);
							}
						}

						Context.SendLogMessage("*".PadRight(30, '*'), StatusType.statusNoChange);
						Context.SendLogMessage("", StatusType.statusNoChange);

					}
					else
					{
						Context.SendLogMessage("Id " + item.Id + " (" + item.Title + ")", StatusType.statusNoChange);
						string subst = fmt;

						foreach (string s in tags)
						{
							// Unlike the chosen-field logging, an unknown tag name here aborts the
							// whole action.
							Field f = item.Fields[s];

							if (f == null)
								throw new EWorkItemException("Field " + s + " not found in work item.");

							string v = (f.Value == null) ? "" : f.Value.ToString();

							// Replace substitutes every occurrence of the tag, so the same field
							// may appear several times in the format. A null value becomes an
							// empty string.
							subst = subst.Replace("{" + s + "}", v);
						}

						// The items' texts are joined with nothing between them, so any separator
						// or line break must be part of the format itself.
						str.Append(subst);
					}

				}

			if (writeFormat)
			{
				// If one of the log options was also set, no item reached the formatting branch,
				// and the variable receives an empty string.
				Context.SetVariable(writeVar, str.ToString());
				Context.SendLogMessage("Done.", StatusType.statusOk);
			}
		}
	}
}
