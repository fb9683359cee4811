/*
 * Base class for network action objects: it seals the MOActionObject lifecycle and action hooks
 * and forwards each to a VONetwork virtual that subclasses override, handling only the "operation"
 * parameter itself. A subclass calls StartTimeoutControl when a request begins. That coroutine
 * then checks the shared progress field once a second and moves communicationStatus to off when
 * the transfer completes, or to timeout when progress stalls too long. Setting CommunicationStatus
 * to any value other than on stops that coroutine. GetTimeSpan measures the minutes between the
 * two NodeDateTime snapshots.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;

namespace Voyager.Network
{
  /// <summary>
  /// Abstract Voyager Network Connection Object
  /// </summary>
  public abstract class VONetwork : MOActionObject
  {
    [Tooltip("Server script access password")]
    [SerializeField] protected String serverPassword = null;

    [Tooltip("Data returned by server scripts")]
    [SerializeField] protected String returnData = null;

    [Tooltip("Download progress value")]
    [SerializeField] protected float progress = 0;

    [Tooltip("Communication Timeout limit (seconds)")]
    [SerializeField] private int timeout;

    [Tooltip("Network Operation")]
    [SerializeField] protected String operation;

    public enum CommStatus { on, off, success, timeout };
    public struct NodeDateTime { public int minute; public int hour; public int day; public int month; public int year; }
    
    protected NodeDateTime curDateTime = new NodeDateTime();
    protected NodeDateTime preDateTime = new NodeDateTime();

    /// <summary>
    /// TimeoutControl writes this field directly rather than through the property, so its own
    /// status changes never stop the coroutine that is making them.
    /// </summary>
    private CommStatus communicationStatus;       // Waiting for message receipt
    protected IEnumerator timeoutControl = null;
    
    /// <summary>
    /// Return Data
    /// </summary>
    public String ReturnData { get { return returnData; } }

    public CommStatus CommunicationStatus
    {
      get { return communicationStatus; }
      set
      {
        // Only off, success or timeout stop the watcher; assigning on leaves a running timeout
        // watch alone.
        if( value != CommStatus.on )
          StopCoroutine( timeoutControl );
        communicationStatus = value;
      }
    }

    protected string formPassword = null;       // ...To allow password change for different server connections... etc.

    protected sealed override void MOActionObjectAwake()
    {
      // The status starts as off before the subclass Awake runs, so no watch is assumed active.
      communicationStatus = CommStatus.off;
      VONetworkAwake();
    }

    protected sealed override void MOActionObjectStart()
    {
      VONetworkStart();
    }

    protected sealed override bool MOActionObjectActivate( ActionBlock p_action )
    {
      return VONetworkActivate(p_action);
    }

    /// <summary>
    /// The operation parameter is consumed here and returns true, so subclasses never receive it in
    /// VONetworkSetParameter.
    /// </summary>
    protected sealed override bool MOActionObjectSetParameter( ActionBlock p_action )
    {
      // "operation" must be set from the data source before action
      if( p_action.ParmProfile.CheckParameter( "operation" ) )
      {
        operation = p_action.GetParameter();
        return true;
      }

      return VONetworkSetParameter(p_action);
    }

    protected sealed override bool MOActionObjectAddElement( ActionBlock p_action )
    {
      return VONetworkAddElement(p_action);
    }

    protected sealed override bool MOActionObjectRemoveElement( ActionBlock p_action )
    {
      return VONetworkRemoveElement(p_action);
    }

    /// <summary>
    /// Return specified Parameter from children sub-objects
    /// </summary>
    protected sealed override string MOActionObjectGetParameter( ParameterProfile p_profile = null, string p_password = null )
    {
      return VONetworkGetParameter(p_profile, p_password);
    }

    ///////////////////////////////////////////////// PROTECTED /////////////////////////////////////////////////

    public static bool IsUrl( string p_url, string p_fileName, out Uri p_uri )
    {
      p_uri = null;

      // Path.Combine adds a separator only when p_url does not already end with one, then the
      // joined text goes through the https check below.
      string fullUrl = Path.Combine( p_url, p_fileName );
      return IsUrl( fullUrl, out p_uri );
    }

    public static bool IsUrl( string p_url, out Uri p_uri )
    {
      p_uri = null;

      // Only absolute https URIs pass; an absolute http address returns false even though p_uri
      // still holds the parsed Uri.
      return Uri.TryCreate( p_url, UriKind.Absolute, out p_uri ) && 
        p_uri.Scheme == Uri.UriSchemeHttps;
    }

    protected void StartTimeoutControl(string p_actionID)
    {
      // The enumerator is kept so StopCoroutine can end this exact coroutine instance later.
      timeoutControl = TimeoutControl(p_actionID);
      StartCoroutine(timeoutControl);
    }
  
    protected void StopTimeoutControl()
    {
      StopCoroutine( timeoutControl );
    }

    private IEnumerator TimeoutControl(string p_actionID)
    {
      communicationStatus = CommStatus.on;
      float preProgress = 0f;
      float time = 0;

      while( true )
      {
        // A complete download or a success status ends the watch and resets the status to off.
        if( progress >= 1 || communicationStatus == CommStatus.success )
        {
          communicationStatus = CommStatus.off;
          yield break;
        }
        else
        {
          // Exact float comparison: any change in progress, however small, resets the stall
          // counter to zero.
          if( preProgress == progress )
          {
            time++;
          }
          else
          {
            preProgress = progress;
            time = 0;
          }
        }

        // Example with timeout 5: progress unchanged over six consecutive checks makes time 6 > 5,
        // so the status becomes timeout.
        if( time > timeout )
        {
          communicationStatus = CommStatus.timeout;
          yield break;
        }

        yield return new WaitForSeconds(1);
      }
    }

    /// <summary>
    /// Both snapshots must hold valid calendar values, because the DateTime constructor throws on
    /// out-of-range fields such as month 0 in a zero-initialised struct. Seconds are fixed at 0 and
    /// the cast truncates. Example: pre 10:58 and cur 11:03 on the same day give 5; a cur earlier
    /// than pre gives a negative count.
    /// </summary>
    protected int GetTimeSpan()
    {
      DateTime cur = new DateTime( curDateTime.year, curDateTime.month, curDateTime.day,
        curDateTime.hour, curDateTime.minute, 0);

      DateTime pre = new DateTime( preDateTime.year, preDateTime.month, preDateTime.day, 
        preDateTime.hour, preDateTime.minute, 0);

      TimeSpan ts = cur - pre;
      return (int) ts.TotalMinutes;
    }

    /////////////////////////////////////////// TO BE OVERRIDDEN ///////////////////////////////////////////

    protected virtual void VONetworkAwake(){}
    protected virtual void VONetworkStart(){}

    /// <summary>
    /// The default implementations log and report failure, so an action a subclass does not handle
    /// returns false, or null for GetParameter.
    /// </summary>
    protected virtual bool VONetworkSetParameter( ActionBlock p_action )
    {
      DebugActionObject("VONetworkSetParameter: Not implemented");
      return false;
    }

    protected virtual bool VONetworkAddElement( ActionBlock p_action )
    {
      DebugActionObject("VONetworkAddElement: Not implemented");
      return false;
    }

    protected virtual bool VONetworkRemoveElement( ActionBlock p_action )
    {
      DebugActionObject("VONetworkRemoveElement: Not implemented");
      return false;
    }

    protected virtual bool VONetworkActivate( ActionBlock p_action )
    {
      DebugActionObject("VONetworkActivate: Not implemented");
      return false;
    }

    protected virtual string VONetworkGetParameter( ParameterProfile p_profile = null, string p_password = null, string p_debug = "" )
    {
      DebugActionObject("VONetworkGetParameter: Not implemented");
      return null;
    }
  }
}
