/*
 * Drives the parking lot screen: it spawns the player's man and car, swaps the car behind an Anna
 * reward popup on upgrade, fills friend spots and invitee islands from social data, and cycles
 * speech bubbles while the central office area is visible. Awake builds the man and first car,
 * Start subscribes to GameCore and SocialManager events that OnDestroy unsubscribes, and
 * CreateControl hooks scroller changes. Coroutines share fields as guards: _carObject, _anna,
 * _fade, _bubble, _inviteBubble and the stored enumerators mark what is shown or running, so a
 * second start is skipped.
 */
using System.Collections.Generic;
using ObvaLin.Core;
using RalteNex;
using UnityEngine;

namespace ObvaLin
{
  public class ParkingLotUI : LotUIBase
  {
    /// <summary>
    /// Invite bubbles wait a random 2 to 6.5 seconds between attempts; with show min and max both
    /// 6, every invite bubble lasts 6 seconds.
    /// </summary>
    const float BubbleWaitMin = 2;
    const float BubbleWaitMax = 6.5f;
    const float BubbleShowMin = 6f;
    const float BubbleShowMax = 6;
    const float FadeOpacity = 0.5f;

    public PPOpacityController opacityController;
    public ParkingLotControl controlPrototype;
    public CarPopup carPopupPrototype;
    public Transform carSpot;
    public ParkingPearl parkingPearlPrototype;
    public ParkingFriendSpot[] friendsSpots;

    public PPSpriteButton bonusButton;
    public PPOpacityController bonusOpacity;

    public PPButton playerButton;
    public PPOpacityController invitesContainer;

    /// <summary>
    /// The running ShowBubble loop; null means none, so it starts at most once and can be stopped
    /// when the area scrolls out of view.
    /// </summary>
    System.Collections.IEnumerator _bubbleCoroutine;
    ManBubble _bubble;

    GameData.Tables.Car _car;
    int _ideasCount;

    /// <summary>
    /// False until ProcessSocial first runs, so that first fill passes false to the spots and later
    /// fills pass true.
    /// </summary>
    bool _hasFriendsSet;
    /// <summary>
    /// All invite islands under invitesContainer; _invitees holds the leading ones that currently
    /// carry a spawned man, in the same order.
    /// </summary>
    ManIslandInvite[] _inviteIslands;
    List<ManIslandInvite> _invitees;

    ManBubble _inviteBubble;

    /// <summary>
    /// The invite bubble loop; it sets itself back to null on exit, which lets
    /// OnCurrentLotIndexChanged start a new one. _allowInviteBubbles is the flag that loop polls.
    /// </summary>
    System.Collections.IEnumerator _inviteBubbles;
    bool _allowInviteBubbles;

    /// <summary>
    /// Non-null means the next ShowCar animates a swap instead of spawning directly.
    /// </summary>
    GameObject _carObject;

    /// <summary>
    /// The reward popup during a car swap; ChangeCar waits until FadeAnna sets it back to null.
    /// </summary>
    TutorialPop _anna;
    Transform _fadeTransform;
    AnimatedFader _fade;

    ParkingLotControl _lotControl;

    void Awake()
    {
      // Preloads each assigned sprite bundle, skipping empty slots.
      if (spriteBundles != null)
      {
        for (int i = 0; i < spriteBundles.Length; i++)
        {
          if (spriteBundles[i])
          {
            spriteBundles[i].Preload();
          }
        }
      }

      // The child island must be a ManIslandAnna, or the explicit cast below throws.
      var island = GetComponentInChildren<ManIslandBase>();
      var man = island.SpawnMan(new SingleManSpawnHelper("BoyWhite").Create, opacityController, null);
      ((ManIslandAnna)island).AnnaMessages = new string[] { "Bubbles.Parking.1", "Bubbles.Parking.2", "Bubbles.Parking.3" };
      var button = man.GetComponent<PPButtonBase>();
      if (button)
      {
        button.Tap = OnManTap;
      }

      // CreateControl later configures the lot control with these cached values.
      _ideasCount = GlobalSingleton<GameCore>.current.GetTotalItems();
      _car = GameData.Tables.GetCarByLevel(GlobalSingleton<GameCore>.current.carLevel);

      // _carObject is still null here, so the car is spawned directly without the swap animation.
      ShowCar(_car);
    }

    public void OnPlayerCarTap(PPButtonBase b)
    {
      Popup.Spawn(carPopupPrototype).SetLabels();
    }

    public void OnCarUpgraded(GameCore core)
    {
      var car = GameData.Tables.GetCarByLevel(GlobalSingleton<GameCore>.current.carLevel);
      ShowCar(car);
    }

    /// <summary>
    /// With a car already shown the swap runs as the ChangeCar coroutine; otherwise the prefab
    /// named by car.prefabName is loaded from Resources/Cars and placed at carSpot's origin.
    /// </summary>
    public void ShowCar(GameData.Tables.Car car)
    {
      if (_carObject != null)
      {
        StartCoroutine(ChangeCar(car));
        return;
      }

      var carPrototype = Resources.Load<GameObject>("Cars/" + car.prefabName);
      _carObject = Instantiate(carPrototype);
      _carObject.transform.parent = carSpot;
      _carObject.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Shows Anna with the gold reward and waits until she is tapped away, waits one second, fades
    /// the old car out at 2 opacity per second (half a second from 1), replaces it, waits for
    /// textures, fades the new car in, then re-enables the new car button. Fades track only the
    /// first sprite's opacity, so the car prefab needs at least one PPSprite.
    /// </summary>
    public System.Collections.IEnumerator ChangeCar(GameData.Tables.Car car)
    {
      yield return StartCoroutine(ShowAnna(car.goldReward));
      // ShowAnna returns once the bubble is up; _anna turns null only when FadeAnna finishes after
      // the tap.
      while (_anna)
        yield return null;

      yield return new WaitForSeconds(1.0f);
      var sprites = _carObject.GetComponentsInChildren<PPSprite>();
      while (sprites[0].opacity > 0)
      {
        foreach (var sprite in sprites)
        {
          sprite.opacity -= 2.0f * Time.deltaTime;
        }
        yield return null;
      }

      Destroy(_carObject);
      _carObject = null;

      var carPrototype = Resources.Load<GameObject>("Cars/" + car.prefabName);
      _carObject = Instantiate(carPrototype);
      _carObject.transform.parent = carSpot;
      _carObject.transform.localPosition = Vector3.zero;
      _carObject.transform.localScale = Vector3.one;

      sprites = _carObject.GetComponentsInChildren<PPSprite>();
      foreach (var sprite in sprites)
      {
        sprite.opacity = 0;
      }
      // Waits at least one frame, then until the texture manager stops loading, so the fade-in
      // starts on textured sprites.
      do
      {
        yield return null;
      } while (GlobalSingleton<PPTextureManager>.current.isLoading);

      while (sprites[0].opacity < 1)
      {
        foreach (var sprite in sprites)
        {
          sprite.opacity += 2.0f * Time.deltaTime;
        }
        yield return null;
      }
      // Requires CreateControl to have set _lotControl before an upgrade reaches this point.
      _lotControl.newCarButton.IsEnabled = true;
    }

    /// <summary>
    /// Taps are ignored until the bubble has fully faded in. FadeAnna lowers the bubble opacity
    /// within the same call, so any later tap on the button or the fader returns here, and the
    /// reward is granted once.
    /// </summary>
    public void OnAnnaTap(PPButtonBase b)
    {
      if (_anna.bubble.opacity < 1)
        return;

      var particle = Instantiate(SingletonBehaviour<MainGame>.current.tutorial.addMoneyParticle);
      particle.transform.parent = SingletonBehaviour<MainGame>.current.coinsObject.transform;
      particle.transform.localPosition = SingletonBehaviour<MainGame>.current
        .tutorial.addMoneyParticle.transform.localPosition;
      GlobalSingleton<GameCore>.current.AddCoins(
        GameData.Tables.GetCarByLevel(GlobalSingleton<GameCore>.current.carLevel).goldReward);
      StartCoroutine(FadeAnna());
    }

    /// <summary>
    /// Removes the fader first, then fades Anna, bubble, text and button together at 2 per second
    /// until Anna's sprite reaches zero; clearing _anna releases ChangeCar's wait.
    /// </summary>
    public System.Collections.IEnumerator FadeAnna()
    {
      RemoveFade(_anna.transform);
      while (_anna.Anna.GetComponent<PPSprite>().opacity > 0)
      {
        _anna.Anna.GetComponent<PPSprite>().opacity -= Time.deltaTime * 2;
        _anna.bubble.opacity -= Time.deltaTime * 2;
        _anna.text.opacity -= Time.deltaTime * 2;
        _anna.buttonNext.GetComponent<PPSprite>().opacity -= Time.deltaTime * 2;
        yield return null;
      }
      Destroy(_anna.gameObject);
      _anna = null;
    }

    /// <summary>
    /// Spawns Anna at the tutorial's spawn x, end y and spawn z, adds the fader, waits for textures
    /// and fades her in at 2 per second while reapplying that position each frame. Only afterward
    /// is the next button wired to OnAnnaTap, the text filled and the bubble faded in.
    /// </summary>
    public System.Collections.IEnumerator ShowAnna(int goldAmount)
    {
      _anna = Instantiate(SingletonBehaviour<MainGame>.current.tutorial.AnnaPrototype);
      _anna.transform.parent = SingletonBehaviour<MainGame>.current.tutorial.parentObj;
      _anna.transform.localPosition = new Vector3(
        SingletonBehaviour<MainGame>.current.tutorial.xSpawnPoint,
        SingletonBehaviour<MainGame>.current.tutorial.yEndPoint,
        SingletonBehaviour<MainGame>.current.tutorial.zSpawnPoint);

      AddFade(_anna.transform);

      var spriteAnna = _anna.Anna.GetComponent<PPSprite>();
      Transform annaTransform = _anna.transform;
      do
      {
        yield return null;
      } while (GlobalSingleton<PPTextureManager>.current.isLoading);

      while (spriteAnna.opacity < 1)
      {
        spriteAnna.opacity += 2.0f * Time.deltaTime;
        annaTransform.localPosition = new Vector3(
          SingletonBehaviour<MainGame>.current.tutorial.xSpawnPoint,
          SingletonBehaviour<MainGame>.current.tutorial.yEndPoint,
          SingletonBehaviour<MainGame>.current.tutorial.zSpawnPoint);
        yield return null;
      }
      yield return null;

      annaTransform.localPosition = new Vector3(
        SingletonBehaviour<MainGame>.current.tutorial.xSpawnPoint,
        SingletonBehaviour<MainGame>.current.tutorial.yEndPoint,
        SingletonBehaviour<MainGame>.current.tutorial.zSpawnPoint);
      _anna.buttonNext.Tap = OnAnnaTap;

      _anna.buttonNext.enabled = true;
      // goldAmount fills the first format slot of the localized message.
      _anna.text.text = string.Format(Localization.GetMessage("Main.AnnaTextNewCar"), goldAmount.ToString());

      yield return StartCoroutine(ShowAnnaBubble());
    }

    /// <summary>
    /// Bubble and text fade in at 4 per second, about a quarter second; the button appears only
    /// afterward and starts shaking, and this is also when OnAnnaTap starts accepting taps.
    /// </summary>
    public System.Collections.IEnumerator ShowAnnaBubble()
    {
      _anna.bubble.opacity = 0;
      _anna.text.opacity = 0;
      _anna.buttonNext.GetComponent<PPSprite>().opacity = 0;

      while (_anna.bubble.opacity < 1)
      {
        _anna.bubble.opacity += Time.deltaTime * 4;
        _anna.text.opacity += Time.deltaTime * 4;
        yield return null;
      }
      _anna.buttonNext.GetComponent<PPSprite>().opacity = 1;
      _anna.buttonNext.StartCoroutine(_anna.buttonNext.GetComponent<ShakingRightLeft>().ShakeAnimation());
    }

    /// <summary>
    /// The fader is created once and shown at FadeOpacity; later calls only move it back to the
    /// tutorial's faderZ. Either way it takes the target's layer and gets a full-screen touch area
    /// plus a button spanning -3000 to 3000 on both axes, so a tap anywhere around Anna counts as
    /// OnAnnaTap.
    /// </summary>
    public void AddFade(Transform t)
    {
      if (_fade == null)
      {
        _fade = AnimatedFader.Create(SingletonBehaviour<MainGame>.current.tutorial.faderZ);
        _fade.Show(FadeOpacity);
        _fadeTransform = _fade.transform;
      }
      else
      {
        _fadeTransform.position = new Vector3(0, 0, SingletonBehaviour<MainGame>.current.tutorial.faderZ);
      }
      _fade.gameObject.layer = t.gameObject.layer;
      _fade.UpdateCamera();

      var layer = _fade.gameObject.AddComponent<TouchLayerArea>();
      layer.FullScreen = true;

      var button = _fade.gameObject.AddComponent<PPButton>();
      button.TouchArea = new Rect(-3000, -3000, 6000, 6000);
      button.Tap = OnAnnaTap;
    }

    /// <summary>
    /// Hides the fader and drops both references, so the next AddFade creates a new one.
    /// </summary>
    public void RemoveFade(Transform t)
    {
      if (_fadeTransform != null)
      {
        _fade.Hide();
        _fade = null;
        _fadeTransform = null;
      }
    }

    /// <summary>
    /// The bonus button is visible and tappable only while a provider exists and its Check returns
    /// false; with no provider or a passing check it is hidden and its tap cleared.
    /// </summary>
    public void DisableBonusButton(SocialManager social)
    {
      var social_check = GlobalSingleton<SocialManager>.current.provider != null ?
        GlobalSingleton<SocialManager>.current.provider.Check() : true;

      if (!social_check)
      {
        bonusButton.Tap = OnBonusTap;
        bonusOpacity.opacity = 1;
      }
      else
      {
        bonusButton.Tap = null;
        bonusOpacity.opacity = 0;
      }
    }

    /// <summary>
    /// Logs the click, then opens the provider's connect UI when a provider is present.
    /// </summary>
    public void OnBonusTap(PPButtonBase b)
    {
      StatisticsManager.current.LogEvent("vk_clicked");
      if (GlobalSingleton<SocialManager>.current.provider != null)
      {
        GlobalSingleton<SocialManager>.current.provider.ShowConnectUI();
      }
    }

    /// <summary>
    /// Friend spots are filled now and on each FriendsChanged. Invite and bonus handling are hooked
    /// only when a social provider exists; without one the bonus button is just hidden.
    /// </summary>
    void Start()
    {
      ProcessSocial(GlobalSingleton<GameCore>.current.socialData);
      GlobalSingleton<GameCore>.current.socialData.FriendsChanged.AddListener(ProcessSocial);

      _inviteIslands = invitesContainer.GetComponentsInChildren<ManIslandInvite>();
      // Must exist before OnInviteesChanged reads it just below.
      _invitees = new List<ManIslandInvite>(_inviteIslands.Length);
      if (GlobalSingleton<SocialManager>.current.provider != null)
      {
        GlobalSingleton<SocialManager>.current.provider.inviteesChanged.AddListener(OnInviteesChanged);
        OnInviteesChanged(GlobalSingleton<SocialManager>.current.provider);

        GlobalSingleton<SocialManager>.current.socialChanged.AddListener(DisableBonusButton);
        DisableBonusButton(GlobalSingleton<SocialManager>.current);
      }
      else
      {
        bonusOpacity.opacity = 0;
      }

      GlobalSingleton<GameCore>.current.CarUpgraded.AddListener(OnCarUpgraded);
      playerButton.Tap = OnPlayerCarTap;
    }

    /// <summary>
    /// Removes the social listeners under the same provider check Start used.
    /// </summary>
    protected override void OnDestroy()
    {
      GlobalSingleton<GameCore>.current.CarUpgraded.RemoveListener(OnCarUpgraded);
      GlobalSingleton<GameCore>.current.socialData.FriendsChanged.RemoveListener(ProcessSocial);
      if (GlobalSingleton<SocialManager>.current.provider != null)
      {
        GlobalSingleton<SocialManager>.current.socialChanged.RemoveListener(DisableBonusButton);
        GlobalSingleton<SocialManager>.current.provider.inviteesChanged.RemoveListener(OnInviteesChanged);
      }

      base.OnDestroy();
    }

    /// <summary>
    /// Rebuilds invitee men: men on islands in use are detached and faded out, then, if the
    /// provider's Check passes, one man is spawned per island up to the smaller of island and
    /// invitee counts. For example, 4 islands and 6 invitees spawn 4 men on islands 0 to 3.
    /// </summary>
    void OnInviteesChanged(SocialProvider provider)
    {
      if (_invitees.Count > 0)
      {
        var oldMen = new List<ManBase>(_invitees.Count);
        for (var i = 0; i < _invitees.Count; i++)
        {
          // Indexing _inviteIslands works because _invitees always holds the first islands in
          // order.
          var man = _inviteIslands[i].DetachMan();
          if (man)
          {
            oldMen.Add(man);
          }
        }
        StartCoroutine(HideMenCoroutine(oldMen));
        _invitees.Clear();
      }

      // Old men are already leaving and _invitees is empty, so a failing check leaves no invitees
      // shown.
      if (!provider.Check())
      {
        return;
      }

      var invitees = new List<SocialInvitee>(_inviteIslands.Length);
      provider.FillInvitees(invitees);

      var count = Mathf.Min(_inviteIslands.Length, invitees.Count);
      if (count == 0)
      {
        return;
      }

      var men = new List<ManBase>(count);
      var spawner = new SocialInviteeSpawner();
      for (var i = 0; i < count; i++)
      {
        spawner.invitee = invitees[i];
        var man = _inviteIslands[i].SpawnMan(spawner.Spawn, invitesContainer, null);
        // Starts invisible; ShowMenCoroutine raises opacity after textures load.
        man.opacity = 0;
        men.Add(man);
        _invitees.Add(_inviteIslands[i]);
      }
      StartCoroutine(ShowMenCoroutine(men));
    }

    /// <summary>
    /// After textures load, each man's opacity rises by deltaTime / 0.5, reaching 1 in about half a
    /// second; destroyed men or men without an island are dropped, and the loop ends when the list
    /// is empty.
    /// </summary>
    System.Collections.IEnumerator ShowMenCoroutine(List<ManBase> men)
    {
      do
      {
        yield return null;
      } while (GlobalSingleton<PPTextureManager>.current.isLoading);

      while (men.Count > 0)
      {
        yield return null;

        float time_factor = Time.deltaTime / 0.5f;
        // Walking backward keeps RemoveAt from skipping the next entry.
        for (var i = men.Count - 1; i >= 0; --i)
        {
          var man = men[i];
          if (!man || !man.island)
          {
            men.RemoveAt(i);
            continue;
          }

          man.opacity += time_factor;
          if (man.opacity >= 1.0f)
          {
            men.RemoveAt(i);
          }
        }
      }
    }

    /// <summary>
    /// Lowers opacity over about half a second and destroys each man's object at zero; already
    /// destroyed men are just dropped.
    /// </summary>
    System.Collections.IEnumerator HideMenCoroutine(List<ManBase> men)
    {
      while (men.Count > 0)
      {
        yield return null;

        float time_factor = Time.deltaTime / 0.5f;
        for (var i = men.Count - 1; i >= 0; --i)
        {
          var man = men[i];
          if (!man)
          {
            men.RemoveAt(i);
            continue;
          }

          man.opacity -= time_factor;
          if (man.opacity <= 0)
          {
            Destroy(man.gameObject);
            men.RemoveAt(i);
          }
        }
      }
    }

    /// <summary>
    /// After each random wait, if no invite bubble is showing and invitees exist, a random invitee
    /// island's man shows its bubble. Clearing _inviteBubbles on exit lets a later visibility
    /// change start a fresh loop.
    /// </summary>
    System.Collections.IEnumerator InviteBubbleCoroutine()
    {
      while (_allowInviteBubbles)
      {
        float waitTime = UnityEngine.Random.Range(BubbleWaitMin, BubbleWaitMax);
        float time = 0;
        while (time < waitTime)
        {
          yield return null;
          time += Time.deltaTime;
        }

        // Visibility may have changed during the wait, so no bubble appears after scrolling away.
        if (!_allowInviteBubbles)
        {
          break;
        }

        if (_inviteBubble || _invitees == null || _invitees.Count == 0)
        {
          continue;
        }

        var island = _invitees[UnityEngine.Random.Range(0, _invitees.Count)];
        ManBubbleConfig config;
        // The config is fetched only when the man exists, because || stops at the first true test.
        if (!island.man || string.IsNullOrEmpty((config = island.GetBubbleConfig()).message))
        {
          continue;
        }

        _inviteBubble = island.man.CreateBubble(config);

        // Stepping the enumerator inline means the next wait starts only after this bubble
        // finishes.
        var showBubble = island.man.ShowBubble(_inviteBubble, UnityEngine.Random.Range(BubbleShowMin, BubbleShowMax));
        while (showBubble.MoveNext())
        {
          yield return showBubble.Current;
        }

        _inviteBubble = null;
      }

      _inviteBubbles = null;
    }

    /// <summary>
    /// Fills up to friendsSpots.Length friends. The first call sets or clears every spot by index
    /// with false; later calls first try to keep the existing spots through CheckExistingSpots and
    /// reassign by index with true only if that fails.
    /// </summary>
    void ProcessSocial(SocialData social)
    {
      var infos = new List<SocialFriend>(friendsSpots.Length);
      social.FillFriends(infos, friendsSpots.Length);

      // The old flag is captured before setting it, so only the very first call sees false.
      var hasFriendsSet = _hasFriendsSet;
      _hasFriendsSet = true;

      if (hasFriendsSet && CheckExistingSpots(infos))
      {
        return;
      }

      for (var i = 0; i < friendsSpots.Length; i++)
      {
        if (i >= infos.Count)
        {
          friendsSpots[i].ClearFriend(hasFriendsSet);
        }
        else
        {
          var friend = infos[i];
          friendsSpots[i].SetFriend(ref friend, hasFriendsSet);
        }
      }
    }

    /// <summary>
    /// Returns true when the friends match the spots that already hold one, refreshing those spots
    /// in place. Matching works like a selection sort on a local list: for friend i it searches
    /// spots from i onward and swaps the match into slot i. With spots [B, A] and infos [A, B], i =
    /// 0 finds A at j = 1 and swaps, giving [A, B].
    /// </summary>
    bool CheckExistingSpots(List<SocialFriend> infos)
    {
      // collection of spots representing current reward state
      var spots = new List<ParkingFriendSpot>(friendsSpots.Length);
      for (var i = 0; i < friendsSpots.Length; i++)
      {
        if (friendsSpots[i].hasFriendSet)
        {
          spots.Add(friendsSpots[i]);
        }
      }

      // the number of friends has changed - don't bother to try to find out what exactly
      if (infos.Count != spots.Count)
      {
        return false;
      }

      // find existing spots representing friends from infos or return false if friend is not found
      for (var i = 0; i < infos.Count; i++)
      {
        var friend = infos[i];
        var found = false;
        for (var j = i; j < spots.Count; j++)
        {
          if (spots[j].RepresentsFriend(ref friend))
          {
            if (j != i)
            {
              var tmp = spots[i];
              spots[i] = spots[j];
              spots[j] = tmp;
            }
            found = true;
            break;
          }
        }
        if (!found)
        {
          return false;
        }
      }

      // Every friend matched, so spot i now represents infos[i] and is refreshed.
      for (var i = 0; i < spots.Count; i++)
      {
        var friend = infos[i];
        spots[i].SetFriend(ref friend, true);
      }

      return true;
    }

    /// <summary>
    /// Opens the visitor popup for the fixed employee man with a localized name, profession and two
    /// hobbies, hiding the name change and hat containers.
    /// </summary>
    void OnManTap(PPButtonBase button)
    {
      var popup = Instantiate(SingletonBehaviour<MainGame>.current.newVisitorPopupPrototype,
        new Vector3(0, 0, 20), Quaternion.identity);

      popup.SetData(new ManInfo(Localization.GetMessage("Main.Man.Jack.Name"),
        Localization.GetMessage("Main.Man.Jack.Profession"), new string[]{
        Localization.GetMessage("Main.Man.Jack.Hobby.1"),
        Localization.GetMessage("Main.Man.Jack.Hobby.2")}, "BoyWhite"));

      popup.closeButton.Tap = popup.Close;
      popup.yourVisitorLabel.text = Localization.GetMessage("Main.YourEmployee");
      popup.nameChangeButtonContainer.SetActive(false);
      popup.hatButtonContainer.SetActive(false);
    }

    /// <summary>
    /// Also starts Anna's bubble loop if the central office area is already visible. The invite
    /// bubble loop is not started here; it starts on a later lot index change while visible.
    /// </summary>
    public override LotUIControlBase CreateControl(LotAreaUI area)
    {
      SingletonBehaviour<MainGame>.current.scroller.CurrentLotIndexChanged.AddListener(OnCurrentLotIndexChanged);

      bool visible = SingletonBehaviour<MainGame>.current.scroller.IsVisible(MainGame.CentralOfficeArea);
      if (visible && _bubbleCoroutine == null)
      {
        _bubbleCoroutine = ShowBubble();
        StartCoroutine(_bubbleCoroutine);
      }

      _lotControl = Instantiate(controlPrototype);
      _lotControl.Configure(_car.level, _ideasCount);

      return _lotControl;
    }

    /// <summary>
    /// Starts or stops Anna's bubble loop to follow visibility and sets the flag the invite loop
    /// polls; a new invite loop starts only after the previous one has ended.
    /// </summary>
    void OnCurrentLotIndexChanged(MainGameScroller scroller)
    {
      bool visible = scroller.IsVisible(MainGame.CentralOfficeArea);
      if (visible && _bubbleCoroutine == null)
      {
        _bubbleCoroutine = ShowBubble();
        StartCoroutine(_bubbleCoroutine);
      }
      else if (!visible && _bubbleCoroutine != null)
      {
        StopCoroutine(_bubbleCoroutine);
        _bubbleCoroutine = null;
      }

      _allowInviteBubbles = visible;
      if (_allowInviteBubbles && _inviteBubbles == null)
      {
        StartCoroutine(_inviteBubbles = InviteBubbleCoroutine());
      }
    }

    /// <summary>
    /// Waits for any previous bubble, then after one second repeats a 3 second Anna bubble followed
    /// by an 8 second pause while this object and Anna exist. If either disappears during a bubble,
    /// it exits without clearing _bubble.
    /// </summary>
    System.Collections.IEnumerator ShowBubble()
    {
      while (_bubble != null) yield return null;

      var island = gameObject.GetComponentInChildren<ManIslandAnna>();
      var anna = island ? island.man : null;
      yield return new WaitForSeconds(1);
      while (gameObject && anna)
      {
        anna.SetBubblePosition(ManIslandStand.BubblePosition, true);
        _bubble = anna.CreateBubble(island.GetBubbleConfig());
        yield return StartCoroutine(anna.ShowBubble(_bubble, UnityEngine.Random.Range(3, 3)));

        if (!anna || !gameObject)
        {
          yield break;
        }

        _bubble = null;
        yield return new WaitForSeconds(8);
      }
    }
  }
}
