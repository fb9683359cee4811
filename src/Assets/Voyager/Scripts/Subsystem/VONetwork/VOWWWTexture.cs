/*
 * Downloads textures over HTTP and keeps a cache database, saved to a file per user and app, that
 * records each texture's version and URL so that a library update can skip files that have not
 * changed. Activation is sent on by parameter: a single download starts one coroutine, while a
 * library update walks every table of the source's "textures" dataset. For each table it compares
 * the entry with the cache, downloads when needed and activates iterationAction. Outcomes are
 * reported as events, through the shared eventData field.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Voyager.Network;

namespace Voyager.Network
{
    /// <summary>
    /// Network component whose only working requests are single texture downloads and the library
    /// update; SetParameter is always rejected.
    /// </summary>
    public class VOWWWTexture : VONetwork
    {
        #region ATTRIBUTES

        /// <summary>
        /// Holds a "Textures" dataset with one table per texture ID; at the end of an update it is
        /// replaced by the source dataset and saved.
        /// </summary>
        [Tooltip("Cached Textures Database")]
        [SerializeField] private VODataBase cachedTexturesDB;
        /// <summary>
        /// Activated once for each texture table that has rows, whether the texture was found
        /// current in the cache or was just processed.
        /// </summary>
        [Tooltip("Action activated during Library update")]
        [SerializeField] private ActionBlock iterationAction;

        #endregion //ATTRIBUTES

        #region FRAMEWORK

        /// <summary>
        /// Binds iterationAction to the owning container; Start below relies on this having run
        /// first.
        /// </summary>
        protected sealed override void VONetworkAwake()
        {
            // IterationAction & iterationListeners
            iterationAction.Awake(container);
        }

        protected sealed override void VONetworkStart()
        {
            iterationAction.Start();
        }

        /// <summary>
        /// Setting parameters is not supported: this logs the action and returns false.
        /// </summary>
        protected sealed override bool VONetworkSetParameter(ActionBlock p_action)
        {
            DebugActionObject("INVALID: Action Target parameters");
            return false;
        }

        /// <summary>
        /// Checked in order: "uploadtexture" is accepted but does nothing. "updateimagelibrary"
        /// returns true as soon as its coroutine starts, and its result arrives later as an event.
        /// </summary>
        protected sealed override bool VONetworkActivate(ActionBlock p_action)
		{
			// 1- DOWNLOAD A TEXTURE FROM URL
			if(p_action.ParmProfile.CheckParameter("uploadtexture"))
                return true;
            else if (p_action.ParmProfile.CheckParameter("downloadtexture") )
            { return DownloadTexture(p_action);}
            else if (p_action.ParmProfile.CheckParameter("updateimagelibrary"))
            {
				StartCoroutine(UpdateTextureAssets(p_action));
            }
            else
            {
				DebugActionObject("INVALID: Action Target parameters");
				return false;
			}

			return true;
		}

        private IEnumerator UpdateTextureAssets(ActionBlock p_action)
        {
            if (cachedTexturesDB == null)
            { 
                DebugActionObject("INVALID: Cached Texture Database reference is null");
                SendResultEvent("updateimagelibrary", "fail");
                yield break;
            }

            VODataBase p_imgDB;

			if( !p_action.Source.GetDataBase(out p_imgDB))
			{
                DebugActionObject("INVALID: Source must return a valid DataBase");
                SendResultEvent("updateimagelibrary", "fail");
                yield break;
            }

            // A source with no "textures" dataset counts as success, and the cache file is left
            // untouched.
            int texturesIndex = p_imgDB.GetDataSetIndex("textures",false);

            if (texturesIndex < 0)
            {
                SendResultEvent("updateimagelibrary", "success");
                yield break;
            }

            DataSet imgs = p_imgDB.Set[texturesIndex];
            // The first row of the first table names the cache file, so an empty first table
            // fails. For example, usrID "u1" and appID "a2" give "u1_a2.tex".
            if (imgs.TableCount == 0 || imgs.Table[0].Row.Count == 0)
            {
                DebugActionObject("INVALID: First texture table has no rows");
                SendResultEvent("updateimagelibrary", "fail");
                yield break;
            }
            string cachedDB = imgs.Table[0].Row[0].usrID + "_" + imgs.Table[0].Row[0].appID + ".tex";
            // When no cache file loads, the code starts from an empty "Textures" dataset, so every
            // texture is treated as new and downloaded.
            if (!LoadCachedTexturesDB(cachedDB))
            {
                DebugActionObject("WARNING: Cached Textures DB not found: " + cachedDB);
                cachedTexturesDB.Clear();
                cachedTexturesDB.AddDataSet().SetBaseName("Textures");
            }

            // >> Check Cached Textures DB
            texturesIndex = cachedTexturesDB.GetDataSetIndex("Textures", false);
            // This can still fail when a loaded file lacks a "Textures" dataset.
            if (texturesIndex == -1)
            {
                DebugActionObject("INVALID: Cached Texture database has no 'Textures' Dataset");
                SendResultEvent("updateimagelibrary", "fail");
                yield break;
            }

            DataSet cachedImages = cachedTexturesDB.Set[texturesIndex];

            for (int i = 0; i < imgs.TableCount; i++)
            {
                DataTable imageTable = imgs.Table[i];

                if (imageTable.Row.Count == 0)
                    continue;

                // The invID of the first row is the texture ID and matches the name of its cached
                // table.
                string imgID = imageTable.Row[0].invID;

                // CheckKey returns -1 when the key is absent, so a missing URL or name becomes an
                // empty string.
                int index = imageTable.CheckKey(";;;;url", "");
                string imgURL = (index != -1) ? imageTable.Row[index].infVal : string.Empty;

                index = imageTable.CheckKey(";;;;name", "");
                string imgName = (index != -1) ? imageTable.Row[index].infVal : string.Empty;

                index = imageTable.CheckKey(";;;;version", "");
                // A texture without a version is never compared or recorded in the cache, but it
                // is still downloaded if it has a URL.
                if (index != -1)
                {
                    string imgVer = imageTable.Row[index].infVal;
                    DebugActionObject("Texture: " + imgID + "\nFile: " + imgName + "\nUrl: " + imgURL + "\nVersion: " + imgVer);

                    // Get the cached image with the same ID
                    texturesIndex = cachedImages.GetDataTableIndex(imgID, false);
                    if (texturesIndex != -1)
                    {
                        // Get Cached Version
                        DataTable cachedImageDT = cachedImages.Table[texturesIndex];

                        index = cachedImageDT.CheckKey(";;;;version", "");
                        if (index != -1)
                        {
                            string cachedVer = cachedImageDT.Row[index].infVal;
                            int cVersion, mVersion;
                            // The download is skipped only when both versions parse as integers
                            // and are equal, the URLs match ignoring case, and the file exists.
                            // For example, cached "3" and source "3" go on to the URL check, while
                            // "3" and "4" fall through to a refresh and a download.
                            if (int.TryParse(cachedVer, out cVersion) && int.TryParse(imgVer, out mVersion))
                            {
                                if (cVersion == mVersion)
                                {
                                    // Check URL - If different, download again
                                    index = cachedImageDT.CheckKey(";;;;url", "");
                                    if (index != -1)
                                    {
                                        string lastURL = cachedImageDT.Row[index].infVal;
                                        if( string.Equals(imgURL, lastURL, System.StringComparison.OrdinalIgnoreCase) )
                                        {
                                            string filePath;
                                            // Check if the texture really exists in the cache
                                            if (BaseAction.FileExists(imgName, out filePath))
                                            {
                                                // On a cache hit, iteration fires, one frame is
                                                // yielded, and continue skips both the download and
                                                // the second activation.
                                                DebugActionObject("Texture file found in cache: " + filePath);
                                                // Activate Element Iteration
                                                iterationAction.Activate();
                                                yield return null;
                                                continue;
                                            }
                                            else
                                            {
                                                DebugActionObject("Texture URL changed or file not found in cache: " + filePath);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                DebugActionObject("A Version parameter is not a number:\nTexture ID: " + imgID + "\nCached version: " + cachedVer + "\nModule version: " + imgVer);

                            }
                        }
                        else
                        {
                            DebugActionObject("Texture is cached but has no Version parameter: " + imgID);
                        }

                        // Delete old table, since it must have been changed
                        cachedImageDT.Row.Clear();
                        // Any mismatch, unparsable version or missing check ends here: the cached
                        // rows are replaced by the source table before the texture is downloaded
                        // again.
                        cachedImageDT.PasteAllRows(imageTable);
                    }
                    else
                    {
                        // The cached texture is new
                        DebugActionObject("Texture is not in cached textures Database: " + imgID);

                        // An ID not yet in the cache gets a copy of the source table.
                        cachedImages.PasteDataTable(imageTable);
                    }
                }
                else
                {
                    DebugActionObject("Texture has no Version parameter: " + imgID);
                }

                // An empty URL means no download, but iteration below still fires for this table.
                if (!string.IsNullOrEmpty(imgURL))
                {
                    //Download Textures
                    yield return StartCoroutine(DownloadTexture(imgURL, imgName));
                }

                // Activate Element Iteration
                iterationAction.Activate();
            }

            // Replace Cached Textures DB
            cachedTexturesDB.Clear();
            // The saved cache becomes the source dataset itself, so the next update compares
            // against this run's versions and URLs. Success is sent whatever the save returns.
            cachedTexturesDB.AddDataSet(imgs);
            SaveCachedTexturesDB(cachedDB);

            SendResultEvent("updateimagelibrary", "success");
        }
        #endregion //FRAMEWORK

        #region IMPORTER
        /// <summary>
        /// Returns false when there is no database reference or when deserializing the named file
        /// fails.
        /// </summary>
        private bool LoadCachedTexturesDB(string p_fileName)
        {
            DebugActionObject("Load Cached Texture Database: " + p_fileName);

            if (cachedTexturesDB == null)
                return false;

            return cachedTexturesDB.DeSerializeComponent(p_fileName);
        }

        /// <summary>
        /// Writes the whole cache database to the named file and returns whether serialization
        /// succeeded.
        /// </summary>
        private bool SaveCachedTexturesDB(string p_fileName)
        {
            if (cachedTexturesDB == null)
                return false;

            DebugActionObject("Save Textures DB: " + p_fileName);

            return cachedTexturesDB.SerializeComponent(p_fileName);
        }
        #endregion //IMPORTER

        #region NETWORK-DOWNLOAD
        /// <summary>
        /// The indexed text of the "downloadtexture" parameter is the file name, and GetParameter
        /// gives the URL. Returns true once the coroutine starts, before the download ends.
        /// </summary>
        private bool DownloadTexture(ActionBlock p_action)
        {
            string fileName;
            if (!p_action.ParmProfile.CheckParameter("downloadtexture", IndexType.text, out fileName))
                return false;

            string url = p_action.GetParameter();
            StartCoroutine(DownloadTexture(url, fileName));

            return true;
        }

        /// <summary>
        /// Downloads one texture and, on success, serializes it under p_name, the same name the
        /// update later checks with FileExists.
        /// </summary>
        private IEnumerator DownloadTexture(string p_url, string p_name)
		{
            VOEventData eventData = new VOEventData();
            eventData.eventAction = "downloadtexture";
			float requestTime = Time.time;
            // The timeout control is keyed by the event name, and a timeout is detected below
            // through CommunicationStatus.
            StartTimeoutControl( eventData.eventAction);
			DebugActionObject("Download Texture: "+p_url);

            // This query flag is appended with "&" when the URL already has a query: for example
            // "img.png?v=2" becomes "img.png?v=2&not_from_cache", and "img.png" becomes
            // "img.png?not_from_cache".
            p_url = p_url + ((p_url != null && p_url.Contains("?")) ? "&" : "?") + "not_from_cache";
            using (var www = UnityWebRequestTexture.GetTexture(p_url))
            {
                yield return www.SendWebRequest();

                DebugActionObject("WWW Post complete @"+Time.time.ToString()+"\n");
                // Progress is set to complete whether the request succeeded, failed or timed out.
                progress = 1f;
                // Verify if operation was done or aborted by timeout
                if (CommunicationStatus == VONetwork.CommStatus.timeout)
                {
                    // Abort
                    DebugActionObject("WWW Post timeout @" + Time.time.ToString() + "\n");
                    // When the timeout has already marked the status, the request is aborted and
                    // no event is sent.
                    www.Abort();
                }
                else
                {
                    // The status is set to success whenever no timeout occurred, even if the
                    // result turns out to be an error.
                    CommunicationStatus = VONetwork.CommStatus.success;
                    eventData.eventObs = "Duration = " + (Time.time - requestTime);
                    if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError || www.result == UnityWebRequest.Result.DataProcessingError)
                    {
                        // The connection, protocol and data-processing error results are reported
                        // as "wwwerror", and the result name is stored in returnData.
                        returnData = www.result.ToString();
                        eventData.eventParameter = "wwwerror";
                        eventData.eventObs = www.result.ToString();
                        DebugActionObject(eventData.DebugData);
                        BaseEvent.ExecuteEvent(eventData);
                    }
                    else
                    {
                        Texture2D tx = ((DownloadHandlerTexture)www.downloadHandler).texture;
                        // A completed request that yields no texture is still reported as
                        // "wwwerror", and nothing is saved.
                        if (tx == null)
                        {
                            eventData.eventParameter = "wwwerror";
                            eventData.eventObs = www.result.ToString();
                        }
                        else
                        { 
                            BaseAction.SerializeTexture(p_name, tx, debugToConsole);
                            eventData.eventParameter = "wwwsuccess";
                            eventData.eventObs = www.result.ToString();
                        }
                        DebugActionObject(eventData.DebugData);
                        BaseEvent.ExecuteEvent(eventData);
                    }

                }
            }
		}

        #endregion //NETWORK-DOWNLOAD

        #region AUXILIAR_METHODS
        private void SendResultEvent(string p_action, string p_result, string p_obs = "")
        {
            // This overwrites the shared eventData field rather than building a local object, so
            // the last result event stays in that field.
            eventData = new VOEventData();
            eventData.eventAction = p_action;
            eventData.eventParameter = p_result;
            eventData.eventObs = p_obs;
            BaseEvent.ExecuteEvent(eventData);
        }
        #endregion //AUXILIAR_METHODS
    }
}
