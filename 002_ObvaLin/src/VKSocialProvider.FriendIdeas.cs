using LitJson;
using RalteNex.VK;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ObvaLin.Core;

namespace ObvaLin
{
	public partial class VKSocialProvider
	{
		/// <summary>
		/// Asks the game server, where reportIdeas sends this player's progress, for the friends'
		/// last reports in one request: the form carries the token as reportIdeas does and the
		/// friends' ids joined by commas. The answer is an object keyed by friend id whose values
		/// read as SocialIdeasReport. A friend missing from the answer, or any failed request,
		/// keeps the report loaded from the save. The friends are then saved and the main reward
		/// is checked.
		/// </summary>
		private IEnumerator GetVKFriendIdeas(List<SocialFriend> friends)
		{
			VKToken token;
			if(GlobalSingleton<VKManager>.current.GetCurrentToken(out token))
			{
				string[] ids = new string[friends.Count];
				for(int i = 0; i < friends.Count; i++)
					ids[i] = friends[i].id;
				
				WWWForm form = new WWWForm();
				form.AddField("userId", token.UserId);
				form.AddField("accessToken", token.AccessToken);
				form.AddField("friends", string.Join(",", ids));
				
				JObject reports = null;
				using(UnityEngine.WWW www = new UnityEngine.WWW(vkApiUrl + "getIdeas", form))
				{
					yield return www;
					
					if(string.IsNullOrEmpty(www.error))
					{
						try
						{
							reports = JValue.FromJson(www.text).Object();
						}
						catch
						{
							UnityEngine.Debug.LogWarning("getIdeas: failed parsing response json");
						}
					}
					else
					{
						UnityEngine.Debug.LogWarning("getIdeas: " + www.error);
					}
				}
				
				if(reports != null)
				{
					for(int i = 0; i < friends.Count; i++)
					{
						JObject report = reports.Object(friends[i].id);
						if(report == null)
							continue;
						
						SocialFriend friend = friends[i];
						friend.report.FromJson(report);
						friends[i] = friend;
					}
				}
			}
			
			GlobalSingleton<GameCore>.current.socialData.SetFriends(this.id, friends);
			VKCheckMainReward();
		}
	}
}
