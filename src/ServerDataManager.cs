/*
 * Signs the player in through MemoryKPIManager and then reconciles UserData with the backend.
 * InitServerDataManager makes sure a user id exists, then tries Login when the user is registered
 * and an api key is stored, and otherwise, or after a refused login, calls Join. A successful
 * sign-in runs Restore, which fetches the status and then the stages; each fetch either overwrites
 * local data or uploads the local data when the server has none, and then Finish hands control to
 * the title scene. A failed Join skips Restore and goes straight to Finish. The Upload methods
 * return at once unless GetIsAuthorized is true.
 */
using System.Collections.Generic;
using UnityEngine;
using WebProtocol;
using ToServer = WebProtocol.Memory.ToServer;
using ToClient = WebProtocol.Memory.ToClient;

/// <summary>
/// Keeps UserData in step with the backend. InitServerDataManager signs in (log in with the stored
/// api key, else join), restores status and stages, then lets the title pick the next scene. Uploads
/// are sent only once signed in. A failed request changes nothing locally, so offline the game plays
/// on with its own data.
/// </summary>
public class ServerDataManager
{
    private static ServerDataManager _instance = null;

    public static ServerDataManager Get
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ServerDataManager();
            }

            return _instance;
        }
    }

    public void InitServerDataManager()
    {
        string userId = UserData.Get.GetUserId();

        // An id equal to the string "Null" counts as absent. A new GUID in "N" form (32 hex
        // digits, no hyphens) is stored before any request, so Join and every later Login use the
        // same id.
        if (userId == "Null")
        {
            userId = System.Guid.NewGuid().ToString("N");
            UserData.Get.SetUserId(userId);
        }

        // Login needs both the registered flag and a non-empty stored key; if either is missing,
        // the user joins instead.
        if (UserData.Get.IsRegistUser() && !string.IsNullOrEmpty(MemoryKPIManager.GetSharedInstance().GetApiKey()))
        {
            MemoryKPIManager.GetSharedInstance().Login(userId, delegate (Response response)
            {
                // A refused login (the server no longer knows the key) joins again under the same id.
                if (response.code == 0)
                {
                    Restore();
                }
                else
                {
                    Join(userId);
                }
            });
        }
        else
        {
            Join(userId);
        }
    }

    /// <summary>
    /// On success the user is marked registered, so the next start tries Login. On failure Finish
    /// runs without Restore, and the title continues with local data.
    /// </summary>
    private void Join(string userId)
    {
        MemoryKPIManager.GetSharedInstance().Join(userId, delegate (Response response)
        {
            if (response.code == 0)
            {
                UserData.Get.SetRegistUser();
                Restore();
            }
            else
            {
                Finish();
            }
        });
    }

    /// <summary>
    /// What the server holds replaces the local data. What it lacks is uploaded from the local data.
    /// </summary>
    private void Restore()
    {
        // The stage request is sent from inside the status callback, so the status is handled
        // first. The stage request goes out whatever the status result was.
        MemoryKPIManager.GetSharedInstance().GetUserStatus(delegate (Response response)
        {
            ToClient.GetUserStatus status = response as ToClient.GetUserStatus;

            if (status.code == 0)
            {
                UserData.Get.SetPlayerStatus(status.heart, status.heart_free, status.beginPlusShot, status.beginBomb, status.beginGuide,
                    status.rainbowBomb, status.waterBomb, status.samesameBomb, status.slot_1, status.slot_2, status.slot_3,
                    status.earlyHeart, status.earlyItem, status.earlyCat, status.purchased, status.isAddColorBomb);
            }
            else
            {
                // A non-zero code uploads the local status instead of reading one.
                UploadStatus();
            }

            // The local stage count sets both the requested range 1..stageCount and the size of
            // the lists rebuilt below.
            int stageCount = UserData.Get.GetPlayerData().ClearStageList.Count;

            MemoryKPIManager.GetSharedInstance().GetUserStage(1, stageCount, delegate (Response stageResponse)
            {
                ToClient.GetUserStage stages = stageResponse as ToClient.GetUserStage;

                // With code 0 and no entries, the local stages are uploaded instead. With a
                // non-zero code, nothing changes locally, but Finish still runs.
                if (stages.code == 0 && stages.userStageList.Count > 0)
                {
                    List<bool> clear = new List<bool>();
                    List<int> star = new List<int>();
                    List<int> score = new List<int>();

                    // Stages the server did not return come back as not cleared, with 0 stars and
                    // 0 score, replacing local progress. Example: stageCount 3 and one entry
                    // {stage 2, clear, 3 stars, 500} give clear [false,true,false], star [0,3,0]
                    // and score [0,500,0].
                    for (int i = 0; i < stageCount; i++)
                    {
                        clear.Add(false);
                        star.Add(0);
                        score.Add(0);
                    }

                    foreach (MemoryKPIManager.UserStageData stageData in stages.userStageList)
                    {
                        // Server stage numbers are 1-based and become index stage-1. Entries
                        // outside 1..stageCount are ignored, so they cannot go out of range.
                        if (stageData.stage >= 1 && stageData.stage <= stageCount)
                        {
                            clear[stageData.stage - 1] = stageData.clear;
                            star[stageData.stage - 1] = stageData.stars;
                            score[stageData.stage - 1] = stageData.score;
                        }
                    }

                    UserData.Get.SetPlayerStage(clear, star, score);
                }
                else if (stages.code == 0)
                {
                    UploadStages();
                }

                // Runs after the stages are handled, whether or not anything was replaced or
                // uploaded.
                Finish();
            });
        });
    }

    /// <summary>
    /// If no title scene controller exists, sign-in ends here and nothing further happens.
    /// </summary>
    private void Finish()
    {
        if (TitleSceneController.GetInstance() != null)
        {
            TitleSceneController.GetInstance().GPLAYLogin();
        }
    }

    /// <summary>
    /// heart is the paid count and heart_free the free one, as SetPlayerStatus reads them back.
    /// </summary>
    public void UploadStatus()
    {
        if (!MemoryKPIManager.GetSharedInstance().GetIsAuthorized())
        {
            return;
        }

        UserData userData = UserData.Get;

        ToServer.SetUserStatus status = new ToServer.SetUserStatus();
        status.heart = userData.GetPlayerData().HeartPay;
        status.heart_free = userData.GetPlayerData().Heart;
        status.beginPlusShot = userData.GetCountPlusBall();
        status.beginBomb = userData.GetCountStartBomb();
        status.beginGuide = userData.GetCountGuide();
        status.rainbowBomb = userData.GetRainbowBomb();
        status.waterBomb = userData.GetWaterCannon();
        status.samesameBomb = userData.GetColorBomb();
        // lastStageIndex is uploaded, but it is not among the values Restore passes to
        // SetPlayerStatus.
        status.lastStageIndex = userData.GetLastStageIndex();
        // Character slots 0, 1 and 2 map to slot_1, slot_2 and slot_3.
        status.slot_1 = userData.GetUsedCharacter(0);
        status.slot_2 = userData.GetUsedCharacter(1);
        status.slot_3 = userData.GetUsedCharacter(2);
        status.earlyHeart = userData.IsTVItem1();
        status.earlyItem = userData.IsTVItem2();
        status.earlyCat = userData.IsTVItem3();
        // The stored value, as SetPlayerStatus writes it (GetFirstPayment only asks whether the key exists).
        status.purchased = PlayerPrefs.GetInt(DefineType.FIRST_PAYMENT.ToString(), 0) == 1;
        status.addColorBomb = userData.GetPlayerData().IsAddColorBomb;

        // The result is only logged, so a failed upload leaves local data as it is.
        MemoryKPIManager.GetSharedInstance().SetUserStatus(status, LogResponse);
    }

    /// <summary>
    /// stageIndex is 1-based, as in UserData.ClearStageInfo.
    /// </summary>
    public void UploadStage(int stageIndex)
    {
        if (!MemoryKPIManager.GetSharedInstance().GetIsAuthorized())
        {
            return;
        }

        // GetStageData reads index stageIndex-1, so stageIndex must lie between 1 and the length
        // of the stage lists.
        MemoryKPIManager.GetSharedInstance().SetUserStage(GetStageData(stageIndex), LogResponse);
    }

    public void UploadStages()
    {
        if (!MemoryKPIManager.GetSharedInstance().GetIsAuthorized())
        {
            return;
        }

        List<MemoryKPIManager.UserStageData> stageDataList = new List<MemoryKPIManager.UserStageData>();

        // Covers every local stage from 1 to Count inclusive, sent in one request.
        for (int i = 1; i <= UserData.Get.GetPlayerData().ClearStageList.Count; i++)
        {
            stageDataList.Add(GetStageData(i));
        }

        MemoryKPIManager.GetSharedInstance().SetUserStages(stageDataList, LogResponse);
    }

    /// <summary>
    /// Needs ClearStageList, ClearStarList and ClearScoreList each to be at least stageIndex long.
    /// For example, stageIndex 1 reads element 0 of each list.
    /// </summary>
    private MemoryKPIManager.UserStageData GetStageData(int stageIndex)
    {
        PlayerData playerData = UserData.Get.GetPlayerData();

        MemoryKPIManager.UserStageData stageData = new MemoryKPIManager.UserStageData();
        stageData.stage = stageIndex;
        stageData.clear = playerData.ClearStageList[stageIndex - 1];
        stageData.stars = playerData.ClearStarList[stageIndex - 1];
        stageData.score = playerData.ClearScoreList[stageIndex - 1];

        return stageData;
    }

    /// <summary>
    /// A success is silent; an error is logged with its code and message, and nothing is retried.
    /// </summary>
    private void LogResponse(Response response)
    {
        if (response.code != 0)
        {
            NLOG.Nlog("ServerDataManager", "Upload", "code : " + response.code + " " + response.message);
        }
    }
}
