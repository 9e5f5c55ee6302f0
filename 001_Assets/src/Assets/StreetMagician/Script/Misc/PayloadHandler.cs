/*
 * Fetches a one-shot promotional payload for the player from a remote server and redeems it on
 * demand. MakeRequest builds a GET request from the API key, player id, version and platform, then
 * hooks Update onto Futile's per-frame SignalUpdate. Update polls until the request finishes,
 * unhooks itself and parses the JSON reply into the shared static dwPayload; it sets
 * PayloadAvailable only when a promo code was found. TriggerPayload then redeems the promo code
 * through Promotion, acknowledges the payload id to the server on success and clears the stored
 * payload. StopCheck and the parse failures go through InvalidatePayload.
 */
using GalriVo.Utility;

using UnityEngine;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Collections.Generic;

namespace GalriVo {
    
    /// <summary>
    /// Holds the request parameters along with the fields parsed from the server reply.
    /// </summary>
    public class DoctorWhoPayload {
        public string   ApiKey              ;
        public string   PlayerId            ;
        public string   Version             ;
        public string   PayloadId           ;
        public string   PromoCode           ;
        public string   UpsightAnnouncement ;
        
        public DoctorWhoPayload() {}
        
        /// <summary>
        /// Copies every field into a new object; the fields are strings, so the copy keeps its
        /// values when the original is dropped.
        /// </summary>
        public DoctorWhoPayload Clone() {
            return new DoctorWhoPayload() {
                ApiKey              = ApiKey             , 
                PlayerId            = PlayerId           , 
                Version             = Version            , 
                PayloadId           = PayloadId          , 
                PromoCode           = PromoCode          , 
                UpsightAnnouncement = UpsightAnnouncement, 
            };
        }
    }
    
    ////////////////////////////////////////////////////////////////////////////////
    // CLASS - PayloadHandler
    /// <summary>
    /// The class <c>PayloadHandler</c>
    /// </summary>
    public class PayloadHandler {
       
        // STATIC - Constant - Private
        
        private static readonly string ServerIp = "https://payload-server.example:19999";
        private static readonly string Platform = "android";
        
        
        // STATIC - Member
        
        private static WWW           payloadRequester   = null ;
        /// <summary>
        /// Whole second of Time.time at which the last waiting message was logged.
        /// </summary>
        private static int           lastUpdateTime     = -1   ;
        private static bool          PrintKVP = false          ;
        public  static bool          _payloadAvailable         ;
        /// <summary>
        /// Shared between MakeRequest, which creates it, Update, which fills it, and
        /// TriggerPayload, which consumes it; it is set to null after parse failures and after it
        /// is consumed.
        /// </summary>
        private static DoctorWhoPayload       dwPayload = null ;
        
        
        // STATIC - Properties - Public
        
        public  static bool PayloadAvailable { get { return _payloadAvailable; } private set { _payloadAvailable = value; }}

        
        // STATIC - Methods - Public
        
        public static bool MakeRequest(string apiKey, string playerId, string version) {
            
            // If a request is currently in progress, then return false
            if(payloadRequester != null && !payloadRequester.isDone) { 
                // Only an unfinished request blocks a new one; a finished request is simply
                // replaced.
                DebugUtils.LogWarning("Payload request already in progress...");
                return false;
            }
            
            // Set internals
            dwPayload = new DoctorWhoPayload();
            dwPayload.ApiKey   = apiKey;
            dwPayload.PlayerId = playerId;
            dwPayload.Version  = version;
            
            // Kick off the web request
            var requestString = string.Format("{0}/request?apikey={1}&playerid={2}&version={3}&plat={4}", ServerIp, WWW.EscapeURL(apiKey), WWW.EscapeURL(playerId), WWW.EscapeURL(version), WWW.EscapeURL(Platform) );
            payloadRequester       = new WWW(requestString);
            
            // Set up the update function
            Futile.instance.SignalUpdate += Update;
            
            // The flag is cleared for the new request; Update, now hooked to SignalUpdate, sets it
            // again only after a full successful parse.
            PayloadAvailable = false;
            DebugUtils.Log("Checking payload: " + ServerIp);
            
            return true;
        }
        
        public static void Update() {
        
            // Check if requester is null
            if(payloadRequester == null) {
                // With nothing to poll, Update unhooks itself so it stops being called each frame.
                Futile.instance.SignalUpdate -= Update;
                LogData.LogMessageKVP("Payloaderror", "nullrequest_or_timeout", PrintKVP);
                return;
            }
           
            if(!payloadRequester.isDone) {
                // Casting to int throttles the waiting message to once per second. For example,
                // frames at 3.2 s and 3.9 s both give 3, so only one message is logged.
                if(lastUpdateTime != (int)Time.time) {
                    lastUpdateTime = (int)Time.time;
                    GalriVo.Utility.DebugUtils.Log("PayloadHandler.Update -- previous request not yet done... : " + Time.time);
                }
                return;
            }
            
            GalriVo.Utility.DebugUtils.Log("Parsing payload request...");
            
            // The request is done. Stop the update function
            Futile.instance.SignalUpdate -= Update;
           
            // A transport error ends the check with the payload cleared.
            if(!string.IsNullOrEmpty(payloadRequester.error)) {
                LogData.LogMessageKVP("PayloadError", payloadRequester.error, PrintKVP);
                InvalidatePayload();
                return;
            }
		   
            Dictionary<string, object> data = null;
           try {
                GalriVo.Utility.DebugUtils.Log("Payload received: " + payloadRequester.text);
                // Newtonsoft leaves nested objects in the dictionary as JObject values and plain
                // strings as strings, which the casts below rely on.
                data = JsonConvert.DeserializeObject<Dictionary<string, object>>(payloadRequester.text);
           }
           catch (System.Exception ex) {
                LogData.LogMessageKVP("PayloadError_Exception", ex.Message, PrintKVP);
                InvalidatePayload();
                return;
           }
           
            // Get status
            if(string.Compare(data["status"] as string, "ok") != 0) {
                // Any status other than exactly ok, compared case-sensitively, invalidates the
                // payload.
                LogData.LogMessageKVP("PayloadError", "status (" + data["status"] + " != ok)", PrintKVP);
                InvalidatePayload();
                return;
            }
            
            // Check if a payload even exists
            if(!data.ContainsKey("payload")) {
                LogData.LogMessageKVP("PayloadError", "payload_not_found", PrintKVP);
                InvalidatePayload();
                return;
            }
            
            // The payload exists - Get the game-specific paylod
            dwPayload.PayloadId = data["payloadId"] as string;
            if(!data.ContainsKey("payload")) {
                LogData.LogMessageKVP("PayloadError", "game_payload_not_found", PrintKVP);
                InvalidatePayload();
                return;
            }
            
            // Get the game payload
            JObject gamePayload = data["payload"] as JObject;
            if(gamePayload == null) {
                LogData.LogMessageKVP("PayloadError", "game_payload_null", PrintKVP);
                dwPayload = null;
                return;
            }
            
            // Check for promo code
            JToken promoCode = null;
            // promoCode is required; without it the whole payload is treated as invalid.
            if(!gamePayload.TryGetValue("promoCode", out promoCode)) {
                LogData.LogMessageKVP("PayloadError", "game_payload_promocode_no_value", PrintKVP);
                InvalidatePayload();
                return;
            }
            dwPayload.PromoCode = promoCode.Value<string>();
            
            // Check for the upsight announcement. Do not call an error if one is not found as this is optional
            JToken upsightAnn = null;
            if(gamePayload.TryGetValue("upsightAnnouncement", out upsightAnn)) {
                dwPayload.UpsightAnnouncement = upsightAnn.Value<string>();
            }
            else {
                // A missing announcement becomes an empty string, which TriggerPayload treats as
                // no placement to request.
                dwPayload.UpsightAnnouncement = string.Empty;
            }
                      
            // Reached only after the status, the payload object and the promo code were all
            // present.
            PayloadAvailable = true;
            
            DebugUtils.Log("Payload is now available!");
        }
        
        public static void StopCheck() {
            DebugUtils.Log("Payload StopCheck received.");
            
            // Acts only if a request was ever made; it unhooks Update and discards any parsed
            // payload.
            if(payloadRequester != null) {
                Futile.instance.SignalUpdate -= Update;
                InvalidatePayload();
                
                DebugUtils.Log("... stopped");
            } else {
                DebugUtils.Log("... ignored. Was not previously started.");
            }
        }
        /// <summary>
        /// Shared reset used by StopCheck, TriggerPayload and the parse failures in Update.
        /// </summary>
        private static void InvalidatePayload() {
            dwPayload        = null;
            PayloadAvailable = false;
        }
        public static void TriggerPayload() {
            DebugUtils.Log("Triggering payload!");
            // Redeems only when a parsed payload is pending; otherwise it just logs.
            if(PayloadAvailable) {
                if(dwPayload == null) {
                    LogData.LogMessageKVP("PayloadError_TriggerPayloadFailed", "dwpayload_null", PrintKVP); 
                    // The flag is reset, so this mismatch is not reported again on the next call.
                    PayloadAvailable = false;
                    return;
                }
                DebugUtils.Log("Sending payload promotion code request: " + dwPayload.PromoCode);
                // The callbacks capture this clone, so the InvalidatePayload call below, which
                // nulls dwPayload, does not change the values they use.
                var newpayload = dwPayload.Clone();
                Promotion.SendPromotionRequest(newpayload.PromoCode, 
                                               false, 
                                               () => {
                                                    // Send acknowledge
                                                    var requestString = string.Format("{0}/ack?apikey={1}&playerid={2}&payloadid={3}", ServerIp, WWW.EscapeURL(newpayload.ApiKey), WWW.EscapeURL(newpayload.PlayerId), WWW.EscapeURL(newpayload.PayloadId) );
                                                    // The acknowledgement is sent only on a successful
                                                    // redemption, and its response is never read.
                                                    new WWW(requestString);
                                                    
                                                    DebugUtils.Log("Sending ACK: " + newpayload.PayloadId);
                                                    
                                                    // Request upsight placement
                                                    if(!string.IsNullOrEmpty(newpayload.UpsightAnnouncement)) {
                                                        SSPHRewardManager.RequestPlacement(newpayload.UpsightAnnouncement);
                                                        DebugUtils.Log("Requesting upsight announcement: " + newpayload.UpsightAnnouncement);
                                                    } else {
                                                        LogData.LogMessageKVP("PayloadError", "no_upsight_placement", PrintKVP);
                                                    }
                                                   
                                                },
                                                () => {
                                                    LogData.LogMessageKVP("PayloadError_SendPromotionRequestFailed", "failure", PrintKVP);
                                                });
                // The payload is cleared as soon as the promotion request is issued, whether or
                // not it later succeeds, so a second TriggerPayload finds nothing available.
                InvalidatePayload();
            }
            else {
                DebugUtils.Log("... payload was not available.");
            }
        }        
    }    
}
