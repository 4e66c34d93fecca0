 /*
  * Builds a four-card booster for one set: each card is drawn from that set's common, uncommon or
  * rare list, then made into a mint physical card with its own shiny roll, a price for that
  * condition and shininess, and the current turn. Fixed minimum loops run first, then a weighted
  * roll fills the remaining slots. Any draw that comes back empty, or whose rarity is already at
  * its cap, is swapped for a common. The three static chance fields are shared cumulative
  * thresholds read on every fill roll.
  */
 using System.Collections.Generic;
 using static Types;

 public static class BoosterUtility
 {
     
     public static Booster CreateBooster(Set set)
     {

         // Slot limits for one booster. With every minimum at zero the three guaranteed loops
         // below add nothing, and caps of one allow at most one uncommon and one rare per booster.
         int nCardsInBooster   = 4;
         int minCommonsInBooster = 0;
         int minUncommonsInBooster = 0;
         int minRaresInBooster = 0;
         int maxUncommonsInBooster = 1;
         int maxRaresInBooster = 1;
            

         var booster = new Booster
         {
             set  = set,
             cards =  new List<PhysicalCard>()
         };

         //Retrieve the cards from the set
         var commonsFromSet  = CardLibraryManager.GetCardsFromSetByRarity(CardRarity.Common, set.id);
         var uncommonsFromSet  = CardLibraryManager.GetCardsFromSetByRarity(CardRarity.Uncommon, set.id);
         var raresFromSet  = CardLibraryManager.GetCardsFromSetByRarity(CardRarity.Rare, set.id);

         for (int i = 0; i < minCommonsInBooster; i++)
         {
             var randomCard = RandomUtility.PopRandomElementFromList(commonsFromSet);
             var newCardShiny = CardLibraryManager.IsNewCardShiny();
             var price        = CardPriceManager.GetCardPrice(randomCard.id, CardCondition.Mint, newCardShiny);

             booster.cards.Add(CardLibraryManager.GeneratePhysicalCard
             (randomCard, CardCondition.Mint, price, true, newCardShiny, ManagerUtility.GetManager<GameTurnManager>().CurrentTurn));
         }
         
         for (int i = 0; i < minUncommonsInBooster; i++)
         {
             var randomCard = RandomUtility.PopRandomElementFromList(uncommonsFromSet);
             var newCardShiny = CardLibraryManager.IsNewCardShiny();
             var price        = CardPriceManager.GetCardPrice(randomCard.id, CardCondition.Mint, newCardShiny);

             booster.cards.Add(CardLibraryManager.GeneratePhysicalCard
             (randomCard, CardCondition.Mint, price, true, newCardShiny, ManagerUtility.GetManager<GameTurnManager>().CurrentTurn));
         }
         
         for (int i = 0; i < minRaresInBooster; i++)
         {
             var randomCard = RandomUtility.PopRandomElementFromList(raresFromSet);
             var newCardShiny = CardLibraryManager.IsNewCardShiny();
             var price        = CardPriceManager.GetCardPrice(randomCard.id, CardCondition.Mint, newCardShiny);

             booster.cards.Add(CardLibraryManager.GeneratePhysicalCard
             (randomCard, CardCondition.Mint, price, true, newCardShiny, ManagerUtility.GetManager<GameTurnManager>().CurrentTurn));
         }
         
         // The roll in 0 to 100 is checked against cumulative thresholds, so with 60/90/100 a roll
         // of 45 takes a common, 72 an uncommon and 95 a rare. An empty list makes the roll fall
         // through: 45 with no commons left tries uncommons, because 45 is also below 90.
         while (booster.cards.Count < nCardsInBooster)
         {
             var random = RandomUtility.Range(0f, 100f);

             Card randomCard = null;
             if (random < chanceOfCommon && commonsFromSet.Count > 0)
             {
                 randomCard = RandomUtility.PopRandomElementFromList(commonsFromSet);
             }
             else if (random < chanceOfUncommon && uncommonsFromSet.Count > 0)
             {
                 randomCard = RandomUtility.PopRandomElementFromList(uncommonsFromSet);
             }
             else if (random < chanceOfRare && raresFromSet.Count > 0)
             {
                 randomCard = RandomUtility.PopRandomElementFromList(raresFromSet);
             }

             // No draw, or an uncommon or rare whose rarity already fills its cap in the booster,
             // is replaced by a common draw; for example, a second rare roll becomes a common.
             if (randomCard == null || randomCard.rarity == CardRarity.Uncommon && (booster.cards.FindAll(c => c.card.rarity == CardRarity.Uncommon).Count >= maxUncommonsInBooster) || randomCard.rarity == CardRarity.Rare && (booster.cards.FindAll(c => c.card.rarity == CardRarity.Rare).Count >= maxRaresInBooster))
             {
                 randomCard = RandomUtility.PopRandomElementFromList(commonsFromSet);
             }
             // Any exception while pricing or generating the card, such as a null card when no
             // list could supply one, is swallowed; nothing is added and the while loop rolls
             // again.
             try
             {
                 var newCardShiny = CardLibraryManager.IsNewCardShiny();
                 var price        = CardPriceManager.GetCardPrice(randomCard.id, CardCondition.Mint, newCardShiny);

                 booster.cards.Add(CardLibraryManager.GeneratePhysicalCard
                 (randomCard, CardCondition.Mint, price, true, newCardShiny, ManagerUtility.GetManager<GameTurnManager>().CurrentTurn));
             }
             catch
             {
             }
         }

         return booster;
     }
     
     
     
     /// <summary>
     /// These are cumulative percentage thresholds, not separate odds: the defaults give 60%
     /// common, 30% uncommon and 10% rare. Being public static, any change affects every later
     /// booster.
     /// </summary>
     public static float chanceOfCommon = 60;
     public static float chanceOfUncommon = 90;
     public static float chanceOfRare = 100;

 }
