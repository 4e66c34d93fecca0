/*
 * Drives the game through scripted input and checks its laptop shop, mail, requests board, phone
 * calls, letters and marketplace. One first day is played once, and the save its night writes is
 * cached in a static field. Each test copies those bytes into a fresh temporary data folder, edits
 * the save's turn and fields, and continues the game from there. Input goes through GameRun.Run,
 * whose returned text is searched for object names and shown fields, while game state is checked
 * directly on the managers found through ManagerUtility. Polling loops repeat a wait-and-show step
 * until an expected name appears or a try limit runs out.
 */
using System;
using System.Linq;
using Xunit;

namespace KardboardKings.Tests
{
    // Buying stock on the laptop, the parcels and letters that come of it, the phone's requests and calls.
    public class BuyingTests
    {
        // Day 1 as a new player plays it (Giuseppe's tutorial, the day sped up with the game's own DaySpeedOverride, the night),
        // played once: the save the night writes is where each test continues from.
        static readonly string[] FirstDay =
        {
            "wait 2", "point EnterShop", "click", "wait 1", "point Giuseppe", "click", "wait 3", "point Continue", "click", "wait 3",
            "point Giuseppe", "point Continue", "click", "wait 3", "hold S", "wait 1", "point NewsPost(Clone)", "click", "wait 1", "release S", "wait 1",
            "point LaptopDot", "point Laptop", "click", "wait 2", "point ExitToRoom", "click", "wait 3",
            "point Continue", "click", "wait 3", "point Giuseppe", "point Continue", "click", "wait 1",
        };
        /// <summary>
        /// Null until FirstNightSave first runs; after that, every test in the process reuses the
        /// same bytes.
        /// </summary>
        static byte[] firstNightSave;

        /// <summary>
        /// English is set on every call, even when the save is already cached, so that the text the
        /// tests match (dialogue lines, notification bodies) is in that language. The first call
        /// sets the scene flags for a new game in slot 0 with kingOfGamesEnabled off, plays
        /// FirstDay and its night, and reads save.game from the run's data folder. Later calls
        /// return the same array.
        /// </summary>
        static byte[] FirstNightSave()
        {
            LocalisationUtility.SetLanguage(LocalisationUtility.Language.English);
            if (firstNightSave == null)
            {
                SceneCommunicatorUtility.continueGame = false;
                SceneCommunicatorUtility.currentSaveIndex = 0;
                SceneCommunicatorUtility.kingOfGamesEnabled = false;
                // The run is disposed at the end of the if block, after the save file has been
                // read.
                using var run = new GameRun("cafeBaba");
                run.Run(FirstDay);
                EndDay(run);
                firstNightSave = System.IO.File.ReadAllBytes(System.IO.Path.Combine(run.DataPath, "save.game"));
            }
            return firstNightSave;
        }

        // The shop continued from that save on the given day, as the menu's Continue opens it, the save changed as the days between would have changed it
        static GameRun ContinueShop(int day, Action<SaveUtility.SaveData> change = null)
        {
            // A GUID names the folder, so no two calls share a save.
            string dataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "kk-tests-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(dataPath);
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(dataPath, "save.game"), FirstNightSave());
            // The engine is reset onto the new folder before the save is read and written back.
            UnityEngine.EngineHost.Reset(dataPath);
            SaveUtility.SaveData save = SaveUtility.GetSavedData().saveSlots[0];
            // The stored turn is one past the day asked: ContinueShop(8) stores gameTurn 9.
            save.gameTurn = day + 1;
            // The caller's edit is applied to the loaded slot before SaveGame writes it, so the
            // game starts with the edit in place. Without a callback, only the turn changes.
            change?.Invoke(save);
            SaveUtility.SaveGame(save);
            SceneCommunicatorUtility.continueGame = true;
            SceneCommunicatorUtility.kingOfGamesEnabled = false;
            // The run is returned undisposed; each caller owns it and disposes it with using.
            var run = new GameRun("cafeBaba", dataPath);
            run.Run("wait 1", "point EnterShop", "click", "wait 1");
            return run;
        }

        // Opens the laptop, the first shop of the day, and puts its first listing in the cart
        static string FillCart(GameRun run)
        {
            // Returns the run's text for these steps, including the shown ShopPage and Cart, which
            // callers search for the shop name, prices and CartCount.
            return run.Run("point Laptop", "click", "wait 1", "point ShopButton", "click", "show ShopPage", "point Listing(Clone)", "click", "show Cart");
        }

        // Today to its evening, then the night into the next day
        static void EndDay(GameRun run)
        {
            Evening(run);
            run.Run("point DoorMesh", "point Door", "click");
            // The body is empty: the condition takes one-second steps, up to 20, and stops at the
            // first output naming NextDay.
            for (int i = 0; i < 20 && !run.Run("wait 1", "show NextDay").Contains("NextDay"); i++)
            {
            }
            // Only once NextDay is shown is it clicked, followed by a ten-second wait.
            run.Run("point NextDay", "click", "wait 10");
        }

        // Today sped up with the game's own DaySpeedOverride, to its evening (the door closed again)
        static void Evening(GameRun run)
        {
            var days = UnityEngine.Object.FindObjectOfType<DayEventManager>();
            int turn = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;
            // The override is added for the current turn at six times speed and applied at once by
            // CheckDaySpeedOverride.
            days.daySpeedOverrides.Add(new Types.DaySpeedOverride { turn = turn, daySpeedMultiplier = 6f, description = "" });
            days.CheckDaySpeedOverride(turn);
            // The first poll, up to 40 one-second steps, waits for the door to show open. The
            // second waits for it to show closed again, which marks the evening.
            for (int i = 0; i < 40 && !run.Run("wait 1", "show OpenDoor").Contains("OpenDoor"); i++)
            {
            }
            for (int i = 0; i < 40 && !run.Run("wait 1", "show ClosedDoor").Contains("ClosedDoor"); i++)
            {
            }
        }

        // A parcel posted the day before: one of the save's own cards, or a booster of the first set
        static Types.MailItem Parcel(SaveUtility.SaveData save, bool booster)
        {
            // A booster listing comes from the first released set. A card listing loads the save's
            // first owned card, so the save needs at least one.
            var listing = booster ? new Types.MarketplaceListing { booster = BoosterUtility.CreateBooster(CardLibraryManager.GetReleasedSets()[0]) }
                : new Types.MarketplaceListing { card = SaveUtility.LoadCard(save.ownedCards[0]) };
            // Both turnsToArrive and maxTurnsToArrive are 1.
            return new Types.MailItem { contents = new System.Collections.Generic.List<Types.MarketplaceListing> { listing }, turnsToArrive = 1, maxTurnsToArrive = 1 };
        }

        // Today sped up with the game's own DaySpeedOverride
        static void SpeedUpToday(float speed)
        {
            // The same override steps as Evening, with a chosen multiplier and no waiting.
            var days = UnityEngine.Object.FindObjectOfType<DayEventManager>();
            int turn = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;
            days.daySpeedOverrides.Add(new Types.DaySpeedOverride { turn = turn, daySpeedMultiplier = speed, description = "" });
            days.CheckDaySpeedOverride(turn);
        }

        // Waits for the postie (the day sped up), talks to him to the end of his dialogue: the mail opens
        static string TalkToThePostie(GameRun run)
        {
            SpeedUpToday(3f);
            for (int i = 0; i < 30 && !!run.Run("wait 1", "show Postie Gustaf").Contains("Postie"); i++)
            {
            }
            string talk = "";
            // Clicks the postie and shows the dialogue, up to 20 times, until a spoken Line
            // appears.
            for (int i = 0; i < 20 && !talk.Contains("Line: "); i++)
            {
                talk = run.Run("wait 1", "point Postie Gustaf", "click", "wait 1", "show Dialogue");
            }
            string mail = "";
            // Continue is clicked, up to six times, until the mail state lists a Letter(Clone).
            // The dialogue text and the mail text are returned joined, so callers can check both.
            for (int i = 0; i < 6 && !mail.Contains("Letter(Clone)"); i++)
            {
                mail = run.Run("point Postie Gustaf", "point Continue", "click", "wait 2", "show MailState");
            }
            return talk + mail;
        }

        // Holds on the first letter as it comes close, dragging across it: the letter opens
        const string OpenLetter = "point Letter(Clone)|wait 3|down|move 100 500|move 600 500|wait 1|up|wait 3";

        [Fact]
        public void AParcelDueTodayBringsThePostieThenTheMailOpensAndItsCardIsTaken()
        {
            using GameRun run = ContinueShop(8, save =>
            {
                // Two parcels: one due in one turn and one due in two.
                Types.MailItem later = Parcel(save, false);
                later.turnsToArrive = 2;
                save.incomingMail = new[] { Parcel(save, false), later };
            });
            // The test expects that, once the shop opens, the parcel due today is no longer in
            // transit and the later one has counted down from 2 to 1.
            Types.MailItem inTransit = Assert.Single(ManagerUtility.GetManager<MailManager>().GetIncomingMail());
            Assert.Equal(1, inTransit.turnsToArrive);

            string mail = TalkToThePostie(run);
            Assert.Contains("Line: Parcel for the card shop!", mail);
            // Splitting on Letter(Clone) and skipping the first piece leaves one piece per
            // occurrence, so exactly one letter is expected.
            Assert.Single(mail.Split("Letter(Clone)").Skip(1));

            // The OpenLetter steps are split on '|' and a show of MailState is appended, so the
            // opened parcel's contents are returned.
            string parcel = run.Run(OpenLetter.Split('|').Concat(new[] { "show MailState" }).ToArray());
            // The title is the text after the first CardTitle: up to the line end. It is later
            // compared with the name of the newest owned card.
            string card = parcel.Split("CardTitle: ")[1].Split('\n')[0];
            int owned = ManagerUtility.GetManager<InventoryManager>().GetPlayerCards().Count;
            // Taking the card removes it from the mail and adds it last to the owned cards,
            // raising the count by one.
            run.Run("point MailCard(Clone)", "wait 1", "click", "wait 2");
            Assert.DoesNotContain("MailCard", run.Run("show MailState"));
            Assert.Equal(owned + 1, ManagerUtility.GetManager<InventoryManager>().GetPlayerCards().Count);
            Assert.Equal(card, ManagerUtility.GetManager<InventoryManager>().GetPlayerCards().Last().card.name);
        }

        [Fact]
        public void ABoosterHeldAndPulledDownOpensIntoItsFourCards()
        {
            using GameRun run = ContinueShop(8, save =>
            {
                // One parcel holding a booster and a card, the card borrowed from a second Parcel
                // call.
                Types.MailItem parcel = Parcel(save, true);
                parcel.contents.Add(Parcel(save, false).contents[0]);
                save.incomingMail = new[] { parcel };
            });
            TalkToThePostie(run);
            Assert.Contains("BoosterName: Base Set", run.Run(OpenLetter.Split('|').Concat(new[] { "show MailState" }).ToArray()));
            // the parcel's card taken before its booster is opened
            run.Run("point MailCard(Clone)", "wait 1", "click", "wait 2");
            // Output holds all of the run's text so far; no exception may have been logged while
            // taking the card.
            Assert.DoesNotContain("Exception", run.Output);

            // The booster is pressed at y 600 and dragged up to y 100 before release. Once opened,
            // it is gone from the mail state.
            string cards = run.Run("point MailBooster(Clone)", "move 600 600", "down", "wait 0.5", "move 600 100", "wait 1", "up", "wait 3", "show MailState");
            Assert.DoesNotContain("MailBooster", cards);
            // Pieces minus one counts occurrences: five pieces mean four cards.
            Assert.Equal(4, cards.Split("CardTitle: ").Length - 1);
            int owned = ManagerUtility.GetManager<InventoryManager>().GetPlayerCards().Count;
            // Taking one of the four leaves three in the mail and adds one owned card.
            run.Run("point MailCard(Clone)", "wait 1", "click", "wait 2");
            Assert.Equal(3, run.Run("show MailState").Split("CardTitle: ").Length - 1);
            Assert.Equal(owned + 1, ManagerUtility.GetManager<InventoryManager>().GetPlayerCards().Count);
        }

        [Fact]
        public void ADecorationBoughtAtDecorDepotComesInABoxThatGivesIt()
        {
            Types.MailItem parcel;
            // Decorations are unlocked and the balance is 30, so the purchase can go through.
            using (GameRun buying = ContinueShop(8, save => { save.decorationsUnlocked = true; save.balance = 30f; }))
            {
                string home = buying.Run("point Laptop", "click", "wait 1", "show HomePage");
                // Piece 0 is the text before the first shop name, so the index is 1-based, like
                // the # suffix: if the wanted shop is listed second, ShopButton#2 is pointed.
                int shop = home.Split("ShopName: ").ToList().FindIndex(name => name.StartsWith("Decor Depot"));
                string page = buying.Run("point ShopButton#" + shop, "click", "show ShopPage", "point Listing(Clone)", "click", "point Checkout", "click", "point Pay", "click", "show CheckoutSucceeded");
                Assert.Matches(@"Amount: @\d+\.\d\d", page);
                // The purchase must leave exactly one parcel in transit, which is kept for the
                // second run.
                parcel = Assert.Single(ManagerUtility.GetManager<MailManager>().GetIncomingMail());
            }

            // the next day, as its save holds the parcel
            using GameRun run = ContinueShop(8, save => { save.decorationsUnlocked = true; save.incomingMail = new[] { parcel }; });
            // The decoration is resolved from the parcel's saved record before delivery, so its
            // ownership can be checked after the box is taken.
            Types.Decoration bought = ManagerUtility.GetManager<DecorationManager>().GetDecorationFromSaved(parcel.contents[0].decoration);
            // This mail is expected to show a box front rather than a card.
            Assert.Contains("BoxFront", TalkToThePostie(run));
            // The box is taken with the same click step used for mail cards.
            run.Run(OpenLetter.Split('|').Concat(new[] { "point MailCard(Clone)", "wait 1", "click", "wait 2" }).ToArray());
            Assert.True(bought.GetOwned());
            Assert.DoesNotContain("Exception", run.Output);
        }

        // A request as the phone gives it: any card of the power asked (and shiny if so), within its days, for its reward
        static Types.AttributeBounty Request(int id, int days, bool shiny = false)
        {
            // The id is the bountyId that later asserts check, and the reward of 3 is what the
            // drop test expects the balance to gain. minPower starts at -1 and every attribute
            // list is empty; a test wanting an impossible request raises minPower.
            return new Types.AttributeBounty(id, days, days)
            {
                minPower = -1, shiny = shiny, reward = 3m, rarities = new System.Collections.Generic.List<Types.CardRarity>(), conditions = new System.Collections.Generic.List<Types.CardCondition>(),
                abilityIds = new System.Collections.Generic.List<int>(), colours = new System.Collections.Generic.List<Types.CardColour>(),
            };
        }

        [Fact]
        public void WhenThePhoneRingsWithARequestSelectingItAcceptsTheRequest()
        {
            using GameRun run = ContinueShop(4, save => save.requestsUnlocked = true);
            SpeedUpToday(6f);
            // Up to 30 one-second polls at six times speed, until the phone mesh shows DotMesh.
            for (int i = 0; i < 30 && !run.Run("wait 1", "show PhoneMesh").Contains("DotMesh"); i++)
            {
            }
            // Before the phone is answered, the board holds no requests; answering brings the
            // notification count to 1.
            Assert.Empty(ManagerUtility.GetManager<BountyBoard>().GetAttributeBounties());
            Assert.Contains("Number: 1", run.Run("point Phone", "click", "wait 2", "show RequestsNotification"));

            string requests = run.Run("point RequestsAnchor", "click", "point RequestsHoverClose", "wait 1", "show Requests");
            // One request with a two-decimal reward, 3 to 5 days left, and an attribute line
            // beginning with "A ".
            Assert.Matches(@"Request\(Clone\)\s+Reward: @\d+\.\d\d\s+DaysLeft: [345] Days\s+Attributes\s+Line: A ", requests);
        }

        [Fact]
        public void TheRequestsPanelOpensOnItsAnchorWithTheRequestsAndARequestPastItsDaysIsGone()
        {
            using GameRun run = ContinueShop(4, save => { save.requestsUnlocked = true; save.requests = new[] { Request(1, 3), Request(2, 2, true), Request(3, 1) }; });
            // Requests of 3, 2 and 1 days were saved; after continuing, ids 1 and 2 remain and id
            // 3 is gone.
            Assert.Equal(new[] { 1, 2 }, ManagerUtility.GetManager<BountyBoard>().GetAttributeBounties().Select(b => b.bountyId));
            Assert.Contains("Number: 2", run.Run("show RequestsNotification"));

            string requests = run.Run("point RequestsAnchor", "click", "point RequestsHoverClose", "wait 1", "show Requests");
            // Days shown are one less than saved: 3 becomes "2 Days", and 2 becomes "1 Day",
            // singular. The shiny request's line names Shiny.
            Assert.Matches(@"Reward: @3.00\s+DaysLeft: 2 Days\s+Attributes\s+Line: A card\s", requests);
            Assert.Matches(@"Reward: @3.00\s+DaysLeft: 1 Day\s+Attributes\s+Line: A .*Shiny", requests);
        }

        // Drags the collection's first card onto a request, W held to keep the requests panel open
        static string DropOnRequest(GameRun run, int request)
        {
            // The card is grabbed before W is held and a frame passes. The pointer then crosses
            // the panel's hover-close area onto request #n (1-based), and Requests is shown while
            // the card is still held, so the fit state is captured before release.
            return run.Run("point CollectionAnchor", "click", "point CardTile(Clone)#1", "down", "hold W", "frames 1", "point RequestsHoverClose", "wait 1",
                $"point Request(Clone)#{request}", "show Requests", "up", "wait 1", "release W", "wait 1");
        }

        [Fact]
        public void ACardDroppedOnARequestItFitsCompletesItForItsRewardAndOneThatDoesNotFitIsRefused()
        {
            Types.AttributeBounty tooStrong = Request(1, 3);
            // int.MaxValue as the minimum power leaves request 1 unfit for any card.
            tooStrong.minPower = int.MaxValue;
            using GameRun run = ContinueShop(8, save => { save.requestsUnlocked = true; save.collectionUnlocked = true; save.requests = new[] { tooStrong, Request(2, 3) }; });
            var board = ManagerUtility.GetManager<BountyBoard>();
            var inventory = ManagerUtility.GetManager<InventoryManager>();
            // A list copy of the owned cards, taken before the drops, to find the card given away.
            var owned = inventory.GetPlayerCards().ToList();
            decimal balance = inventory.GetBalance();
            int reputation = ManagerUtility.GetManager<ReputationManager>().GetReputation();

            // The refused drop leaves both requests and every owned card in place.
            Assert.Contains("CardDoesNotFit", DropOnRequest(run, 1));
            Assert.Equal(2, board.GetAttributeBounties().Count);
            Assert.Equal(owned.Count, inventory.GetPlayerCards().Count);

            Assert.Contains("CardFits", DropOnRequest(run, 2));
            Assert.Equal(new[] { 1 }, board.GetAttributeBounties().Select(b => b.bountyId));
            // The given card is the only one in the copy that is no longer owned.
            Types.PhysicalCard given = Assert.Single(owned.Where(c => !inventory.GetPlayerCards().Contains(c)));
            Assert.Equal(balance + 3m, inventory.GetBalance());
            // Reputation rises by what the board computes for this request at the given card's
            // price, with a fresh Request(2, 3) standing in for the completed one.
            Assert.Equal(reputation + board.DetermineRepForFulfillingBounty(Request(2, 3), CardPriceManager.GetCardPrice(given)), ManagerUtility.GetManager<ReputationManager>().GetReputation());
        }

        [Fact]
        public void OnTheDayOfAScriptedCallThePhoneRingsAndAnsweringItRunsTheCallAndItsEndEvent()
        {
            using GameRun run = ContinueShop(3);
            // On day 3 a letter shows first and must be closed.
            run.Run("wait 3", "point CloseLetter", "click");
            SpeedUpToday(3f);
            for (int i = 0; i < 30 && !run.Run("wait 1", "show PhoneMesh").Contains("DotMesh"); i++)
            {
            }
            // Nothing is in transit before the call; after its dialogue ends, one package with two
            // booster listings is.
            Assert.Empty(ManagerUtility.GetManager<MailManager>().GetIncomingMail());
            string call = run.Run("point Phone", "click", "wait 2", "show Dialogue");
            Assert.Contains("Line: Hello, this is Cardboard Corner! Thanks for your first order.", call);
            // Continue is clicked, up to six times, while a dialogue Line is still shown.
            for (int i = 0; i < 6 && run.Run("show Dialogue").Contains("Line:"); i++)
            {
                run.Run("point Phone", "point Continue", "click", "wait 3");
            }
            Assert.DoesNotContain("Line:", run.Run("show Dialogue"));

            Types.MailItem package = Assert.Single(ManagerUtility.GetManager<MailManager>().GetIncomingMail());
            Assert.Equal(2, package.contents.Count(c => c.IsBoosterAd()));
        }

        [Fact]
        public void EachMorningTheMarketplaceGetsNewListingsThatDifferFromTheDayBefore()
        {
            using GameRun run = ContinueShop(8);
            var market = ManagerUtility.GetManager<MarketplaceManager>();
            // A list copy, since listedAds is read again after the night.
            var before = market.listedAds.ToList();
            Assert.NotEmpty(before);
            Assert.Contains(before, ad => ad.turnCreated == 1 && ad.IsCardAd());
            // Every booster ad holds four cards.
            Assert.All(before.Where(ad => ad.IsBoosterAd()), ad => Assert.Equal(4, ad.booster.cards.Count));

            EndDay(run);
            Assert.Contains(market.listedAds, ad => ad.turnCreated == 9);
            Assert.Contains(before, ad => !market.listedAds.Contains(ad));
            // Vintage, decoration and airline shops are left out; every other shop's listing count
            // must lie between its minAds and maxAds.
            foreach (Types.MarketplaceShop shop in market.shops.Where(s => s.cardRange != Types.MarketplaceShop.CardRange.Vintage && !s.decorationShop && !s.airlineShop))
            {
                Assert.InRange(market.GetListingsForShop(shop).Count, shop.minAds, shop.maxAds);
            }
            Assert.Contains("ShopName: ", run.Run("point Laptop", "click", "wait 1", "show HomePage"));
        }

        [Fact]
        public void AShopsListingsShowWithPricesAndTheCartTakesThemInAndOut()
        {
            using GameRun run = ContinueShop(5);
            string page = FillCart(run);
            // The shop name is the text after the first ShopName: up to the line end, and it must
            // be one of the three listed shops.
            string shop = page.Split("ShopName: ")[1].Split('\n')[0];
            Assert.Contains(shop, new[] { "Cardboard Corner", "Booster Barn", "Vintage Vault" });
            Assert.Matches(@"Amount: @\d+\.\d\d", page);
            Assert.Contains("titleGO: ", page);
            Assert.Contains("CartCount: 1", page);

            string cart = run.Run("point Checkout", "click", "show CheckoutPage");
            Assert.Contains("ShopName: " + shop, cart);
            Assert.Matches(@"CartItem\(Clone\)\s+Name: \w+", cart);
            // Checkout shows a fee of 0.50.
            Assert.Contains("ProcessingFee: @0.50", cart);

            // Removing the only item empties the checkout, and the cart no longer shows a count.
            Assert.Contains("NoItemsText", run.Run("point Remove", "click", "show CheckoutPage"));
            Assert.DoesNotContain("CartCount", run.Run("show Cart"));
        }

        // Items left in the cart: the door warns first; its "Go back!" returns to the room, its "End day" goes on to the night
        [Fact]
        public void TheDoorWarnsOfItemsLeftInTheCartAndItsButtonsGoBackOrEndTheDay()
        {
            using GameRun run = ContinueShop(8);
            FillCart(run);
            // Back to the room before the evening, so the door can be reached.
            run.Run("point ExitToRoom", "click");
            Evening(run);
            string warning = run.Run("point DoorMesh", "point Door", "click", "wait 1", "show NotificationState");
            Assert.Contains("NotificationBody: Items left in your cart will be lost at the end of the day", warning);
            Assert.Contains("NotificationButton2: End day", warning);
            var states = ManagerUtility.GetManager<UIStateManager>();
            // Button 1 returns to the room state; button 2 ends the day and moves to the shop
            // exterior state.
            run.Run("point NotificationButton1", "click", "wait 1");
            Assert.Equal(UIStateManager.UIStateType.RoomState, states.GetCurrentState());
            run.Run("point DoorMesh", "point Door", "click", "wait 1", "point NotificationButton2", "click", "wait 1");
            Assert.Equal(UIStateManager.UIStateType.ShopExteriorState, states.GetCurrentState());
        }

        [Fact]
        public void CheckoutPaysTheTotalAndPostsAParcelOrIsRefusedWithoutTheMoney()
        {
            // With 0.50 the payment is refused, the balance stays 0.50 and no parcel is posted.
            using (GameRun poor = ContinueShop(5, save => save.balance = 0.5f))
            {
                FillCart(poor);
                string refused = poor.Run("point Checkout", "click", "point Pay", "click", "show CheckoutFailed", "show BalanceText");
                Assert.Contains("Message: You cannot afford all these items", refused);
                Assert.Contains("BalanceText: @0.50", refused);
                Assert.Empty(ManagerUtility.GetManager<MailManager>().GetIncomingMail());
            }

            using GameRun run = ContinueShop(5, save => save.balance = 30f);
            FillCart(run);
            string total = run.Run("point Checkout", "click", "show TotalCost");
            // The total is read from after TotalCost: @; a total of 4.50 must leave a balance of
            // 25.50.
            decimal cost = decimal.Parse(total.Split("TotalCost: @")[1].Split('\n')[0]);
            Assert.Contains($"BalanceText: @{30m - cost:0.00}", run.Run("point Pay", "click", "show CheckoutSucceeded", "show BalanceText"));
            Types.MailItem parcel = Assert.Single(ManagerUtility.GetManager<MailManager>().GetIncomingMail());
            Assert.Single(parcel.contents);
            // Turns to arrive equal the minimum delivery time of the listing's shop, looked up by
            // shopId.
            Assert.Equal(ManagerUtility.GetManager<MarketplaceManager>().shops[parcel.contents[0].shopId].minTimeToDeliver, parcel.turnsToArrive);
        }

        [Fact]
        public void ALetterDueAtTheStartOfTheDayShowsAndClosingItRunsItsEvents()
        {
            using GameRun run = ContinueShop(2);
            // On day 2 a letter is due at the start, and the requests anchor appears on the canvas
            // only after it is closed.
            string letter = run.Run("wait 2", "show LetterState");
            Assert.Contains("LetterBody: Dear shopkeeper, / The card club has heard of your shop.", letter);
            Assert.Contains("LetterSignature: The card club", letter);
            Assert.DoesNotContain("RequestsAnchor", run.Run("show Canvas"));

            Assert.Contains("RequestsAnchor", run.Run("point CloseLetter", "click", "wait 1", "show Canvas"));
        }
    }
}
