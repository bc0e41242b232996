/*
 * Writes a count of each feature, sub-feature and annotation type in the active SolidWorks
 * document to the application's journal as comment lines. It gets the application object first,
 * with the per-session lookup when MultiSession is set, and then counts every name into one shared
 * table. Annotation types are turned into names through an enum table loaded from SWPath, and
 * drawings are read view by view. It returns 0 on success or when there is no active document, and
 * 1 only when the per-session lookup throws.
 */
namespace swBackOfficeTask
{
    using System;
    using System.Collections;
    using Microsoft.VisualBasic;


	using SolidWorks.Interop.swconst;
    public class modFeatureTree
	{
	
    public static short GetFeatures(ref int glbProcessID, ref bool MultiSession, ref string SWPath)
		{
            short tempGetFeatures = 0;
            dynamic X = null;
            dynamic SWDoc = null;
            dynamic SWModel = null;
            dynamic Feat = null;
            dynamic subFeat = null;
            dynamic swPropMgr = null;

            modMainClassMod mModT = new modMainClassMod();
            dynamic[] ss_array = null;

            string IRT = "";

			try
            {

				Hashtable sTable = default(Hashtable);
				// Keys are type or annotation names and values are counts, so equal names from
				// features and annotations add up to one line.
				Hashtable cTable = new Hashtable();
				object dname = null;
                object fname = null;
                short nun = 0;
                string p = null;
				if (MultiSession)
				{
					// IRT is cleared right after this call, so only an exception thrown inside
					// MyCreateObj is caught and turned into a result of 1.
					IRT = "Err_MyCreateObject";
					X = modMainClassMod.MyCreateObj(glbProcessID);
					IRT = "";
				}
				
				// This is reached when MultiSession is off or when MyCreateObj returned null.
				if (X== null)
				{
					X = mModT.CreateSWObject(false);
				}
				 
				SWDoc = (X.ActiveDoc);
				SWModel = SWDoc;

				// The method returns 0 here, as on success, and writes nothing to the journal.
				if (SWDoc == null)
				{
					return tempGetFeatures;
				}
				 
				JournalErrors.InfoHeaderToJournal(ref glbProcessID, ref MultiSession);
				 
				X.RecordLine("'   Feature List");
				
				Feat = (SWDoc.FirstFeature);
				 
				while (Feat != null)
				{
					dname = Feat.GetTypeName;
					if (cTable.Contains(dname))
					{
						cTable[dname] = (int) cTable[dname] + 1;
					}
					else
					{
						cTable.Add(dname, 1);
					}
					
					subFeat = Feat.GetFirstSubFeature;
					while (subFeat != null)
					{
						dname = subFeat.GetTypeName;
						if (cTable.Contains(dname))
						{
							cTable[dname] = (int) cTable[dname] + 1;
						}
						else
						{
							cTable.Add(dname, 1);
						}
						
						subFeat = subFeat.GetNextSubFeature();
					}
					
					Feat = Feat.GetNextFeature();
				}
				
				sTable = new Hashtable();
				p = "swAnnotationType_e";
				// Annotations are counted only when the enum loads with 0; otherwise the list
				// holds features alone.
				if ((int)modGetSWEnum.LoadSWEnum(ref sTable, ref p, ref SWPath) == 0)
				{
					if (SWModel.GetType().Equals((int)swDocumentTypes_e.swDocDRAWING))
					{
						SWDoc = SWModel.GetFirstView;
					}
					
					do
					{
						Feat = SWDoc.GetFirstAnnotation2();
						
						while (Feat != null)
						{
							dname = Feat.GetType();
							fname = sTable[dname];
							
							// Annotation types missing from the table or with an empty name there are
							// not counted.
							if (Convert.ToString(fname) != "")
							{
								if (cTable.Contains(fname))
								{
									cTable[fname] = (int) cTable[fname] + 1;
								}
								else
								{
									cTable.Add(fname, 1);
								}
							}
							
							Feat = Feat.GetNext2();
						}
						
						// A part or assembly gets one pass, while a drawing repeats until
						// GetNextView gives null.
						if (!SWModel.GetType().Equals((int)swDocumentTypes_e.swDocDRAWING))
						{
							break;
						}
						
						SWDoc = SWDoc.GetNextView;
					}
					while (SWDoc != null);
				}
				
				ss_array = new dynamic[cTable.Count];
				// Hashtable order is not defined, so the lines come out in no fixed order.
				cTable.Keys.CopyTo(ss_array, 0);
				for (nun = 0; nun < cTable.Count; nun++)
				{
					X.RecordLine("'      " + ss_array[nun] + "    Qty: " + cTable[ss_array[nun]]);
				}
				
				X.RecordLine("'   End Feature List");
				X.RecordLine(" ");
				tempGetFeatures = 0;
				return tempGetFeatures;
			}
            catch
            {
				// Any other exception is rethrown to the caller.
				if (IRT != "Err_MyCreateObject")
				{
					throw;
				}
			}
			
			string failMsg = "Get Features - Failed";
			mModT.WriteTraceLog(ref failMsg);
			tempGetFeatures = 1;
			
			X = null;
			SWDoc = null;
			Feat = null;
			subFeat = null;
			swPropMgr = null;
			
			return tempGetFeatures;
		}
    }
}
