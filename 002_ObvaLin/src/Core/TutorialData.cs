/*
 * Holds the player's tutorial progress and converts it to and from a JObject: the current stage
 * and sub-stage, five per-feature passed flags, a queue of stage numbers and one stored stage
 * snapshot. Stage, sub-stage and the flags sit together in the State struct. ToJson copies that
 * struct, lets PreSave rewrite it into the point a reloaded game should resume from, writes the
 * JSON, then puts the copy back with PostSave. The running game therefore never sees the save-time
 * rewrites; only the saved data does.
 */
using System.Collections.Generic;

using UnityEngine;
using LitJson;

using ObvaLin.GameData;

namespace ObvaLin.Core {
public class TutorialData
{
    /// <summary>
    /// State is a value type, so assigning it copies all seven fields at once; PreSave and PostSave
    /// rely on that to take and restore a full snapshot.
    /// </summary>
    private State _state;

    /// <summary>
    /// _stored and the two stored values form one snapshot slot outside State, so PreSave never
    /// rewrites them and they are saved exactly as StoreStage left them.
    /// </summary>
    private bool _stored;
    private int _storedStage;
    private int _storedSubStage;

    private struct State
    {
        public int stage;
        public int subStage;
        public bool upgradesPassed;
        public bool pearlsPassed;
        public bool categoryPassed;
        public bool cleaningPassed;
        public bool hatsPassed;
    }

    /// <summary>
    /// Stage values MainGame checks: Inactive is a new game before the intro, Done the stage 3
    /// left after the intro stages, Finished no tutorial running (Tutorial.TUTORIAL_NONE).
    /// </summary>
    public enum Stage
    {
        Inactive = Tutorial.TUTORIAL_INTRO,
        Done = 3,
        Finished = Tutorial.TUTORIAL_NONE,
    }
    
    public TutorialData()
    {
        queue = new List<int>();
    }
    
    /// <summary>
    /// Only the constructor assigns the list; FromJson clears and refills the same list, so a
    /// reference taken from this property stays current after a load.
    /// </summary>
    public List<int> queue { get; private set; }
    
    public int stage
    {
        get { return _state.stage; }
        set { _state.stage = value; }
    }
    public int subStage
    {
        get { return _state.subStage; }
        set { _state.subStage = value; }
    }
    public bool upgradesPassed
    {
        get { return _state.upgradesPassed; }
        set { _state.upgradesPassed = value; }
    }
    public bool pearlsPassed
    {
        get { return _state.pearlsPassed; }
        set { _state.pearlsPassed = value; }
    }
    public bool categoryPassed
    {
        get { return _state.categoryPassed; }
        set { _state.categoryPassed = value; }
    }
    public bool cleaningPassed
    {
        get { return _state.cleaningPassed; }
        set { _state.cleaningPassed = value; }
    }
    public bool hatsPassed
    {
        get { return _state.hatsPassed; }
        set { _state.hatsPassed = value; }
    }
    
    public void FromJson(JObject data)
    {
        stage = data.Int("stage");
        subStage = data.Int("subStage");
        upgradesPassed = data.Bool("upgradesPassed");
        pearlsPassed = data.Bool("pearlsPassed");
        categoryPassed = data.Bool("categoryPassed");
        cleaningPassed = data.Bool("cleaningPassed");
        hatsPassed = data.Bool("hatsPassed");
        
        queue.Clear();
        var queueArray = data.Array("queue");
        if (queueArray != null) {
            // Growing the capacity once to the array's length avoids repeated reallocation while
            // the loop adds items.
            if (queue.Capacity < queueArray.Count) {
                queue.Capacity = queueArray.Count;
            }
            for (int i = 0; i < queueArray.Count; ++i) {
                queue.Add(queueArray[i].Int());
            }
        }
        
        // _stored is cleared before the key check, so a snapshot from earlier play doesn't survive
        // loading data that has none.
        _stored = false;
        if (data != null && data.ContainsKey("storedStage")) {
            _stored = true;
            _storedStage = data.Int("storedStage");
            _storedSubStage = data.Int("storedSubStage");
        }
    }

    /// <summary>
    /// Stages not listed in the switch are saved unchanged.
    /// </summary>
    private void PreSave(out State backup)
    {
        backup = _state;
        switch (stage)
        {
            // The intro is saved at sub-stage 0, so a reload restarts it from the beginning.
            case Tutorial.TUTORIAL_INTRO:
                stage = Tutorial.TUTORIAL_INTRO;
                subStage = 0;
                break;
            case Tutorial.TUTORIAL_SWIPE_AND_BUILD:
                // Example: subStage 3 is saved as TUTORIAL_INTRO at 0; subStage 5 or more is saved
                // as TUTORIAL_INTRO_MINI at 0.
                if (subStage < 5) {
                    stage = Tutorial.TUTORIAL_INTRO;
                    subStage = 0;
                } else {
                    stage = Tutorial.TUTORIAL_INTRO_MINI;
                    subStage = 0;
                }
                break;
            case Tutorial.TUTORIAL_INTRO_MINI:
                // The reset goes through the current GameCore's tutorialData; when that object is
                // this instance, the saved subStage is 0 and PostSave restores the live value.
                GlobalSingleton<GameCore>.current.tutorialData.subStage = 0;
                break;
            case Tutorial.TUTORIAL_LOTS_STORY:
                // Below sub-stage 2 the story is saved at 0. From 2 on, the stage is saved as
                // TUTORIAL_NONE only while MainGame.returnlotIndex is negative and the core has at
                // least one lot; otherwise the state is saved as it is.
                if (subStage < 2) {
                    subStage = 0;
                } else if (MainGame.returnlotIndex < 0 && GlobalSingleton<GameCore>.current.lots.Count > 0) {
                    stage = Tutorial.TUTORIAL_NONE;
                    subStage = 0;
                }
                break;
            case Tutorial.TUTORIAL_PEARL:
                subStage = 0;
                break;
            case Tutorial.TUTORIAL_UPGRADES:
                // Saving during this stage records it as passed in the file only; the live flag
                // keeps its prior value once PostSave runs.
                upgradesPassed = true;
                stage = Tutorial.TUTORIAL_NONE;
                subStage = 0;
                break;
            case Tutorial.TUTORIAL_CLEANING:
                cleaningPassed = true;
                stage = Tutorial.TUTORIAL_NONE;
                subStage = 0;
                break;
            case Tutorial.TUTORIAL_HATS:
                stage = Tutorial.TUTORIAL_NONE;
                // Hats is always saved as finished but marked passed only from sub-stage 4. For
                // example, subStage 2 saves TUTORIAL_NONE with hatsPassed left as it was.
                if (subStage >= 4) {
                    hatsPassed = true;
                }
                subStage = 0;
                break;
            case Tutorial.TUTORIAL_NEW_CATEGORY:
                // From sub-stage 2 the stage is saved as passed and finished; before that it keeps
                // its stage and restarts at 0.
                if (subStage >= 2) {
                    categoryPassed = true;
                    stage = Tutorial.TUTORIAL_NONE;
                    subStage = 0;
                } else {
                    subStage = 0;
                }
                break;
        }
    }

    private void PostSave(ref State backup)
    {
        // The struct assignment restores every State field, including any flag PreSave set, so
        // saving leaves the live tutorial as it was.
        _state = backup;
    }
    
    public void ToJson(JObject data)
    {
        State backup;
        // PreSave must run before the writes, because they read the rewritten properties.
        PreSave(out backup);
        
        data["stage"] = stage;
        data["subStage"] = subStage;
        data["upgradesPassed"] = upgradesPassed;
        data["pearlsPassed"] = pearlsPassed;
        data["categoryPassed"] = categoryPassed;
        data["cleaningPassed"] = cleaningPassed;
        data["hatsPassed"] = hatsPassed;
        // An empty queue writes no key, and FromJson reads a missing queue as empty.
        if (queue.Count > 0) {
            var queueArray = new JArray(queue.Count);
            for (int i = 0; i < queue.Count; ++i) {
                queueArray.Add(queue[i]);
            }
            data["queue"] = queueArray;
        }
        if (_stored) {
            data["storedStage"] = _storedStage;
            data["storedSubStage"] = _storedSubStage;
        }
        
        PostSave(ref backup);
    }
    
    public void Reset()
    {
        // Passes null to FromJson instead of clearing fields itself, so the result depends on how
        // FromJson and the JObject accessors treat null data.
        FromJson(null);
    }
    
    public void AddStageFirst(int stage)
    {
        // Moves the stage to the front. With queue [4, 7, 2] and stage 2, index 2 is removed and
        // re-inserted, giving [2, 4, 7]. A stage already at index 0 leaves the queue as it is, and
        // an absent stage (index -1) is inserted at the front.
        var index = queue.IndexOf(stage);
        if (index > 0) {
            queue.RemoveAt(index);
            index = -1;
        }
        if (index < 0) {
            queue.Insert(0, stage);
        }
    }
    
    public void SetStage(int stage)
    {
        // Appends only if the stage isn't queued yet, so no duplicate enters from here; the stage
        // property is not changed.
        var index = queue.IndexOf(stage);
        if (index < 0) {
            queue.Add(stage);
        }
    }
    
    public void StoreStage()
    {
        // Only one snapshot is kept, so a second call before RecoverStage overwrites the first.
        _stored = true;
        _storedStage = stage;
        _storedSubStage = subStage;
    }
    
    public void RecoverStage()
    {
        // With a snapshot it restores both values and empties the slot, so a second call does
        // nothing.
        if (!_stored) {
            return;
        }
        _stored = false;
        stage = _storedStage;
        subStage = _storedSubStage;
    }
}
}
