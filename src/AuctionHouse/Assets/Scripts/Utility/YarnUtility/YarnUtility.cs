/*
 * Static helpers around Yarn dialogue: scanning a compiled program's node instructions, turning an
 * event template's variable templates into concrete dialogue variables, and mapping the special
 * event at a dialogue's end to the next UI state. SolidifyEventVariables drives SolidifyVariable,
 * which appends each finished variable to the event's own list. For card and market-price types,
 * it also adds the variable to the returned dictionary, keyed by variable name. Variables priced
 * relative to another variable need that variable to be on the event already, so they can be
 * deferred to a second pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static CustomerDialogue;
using UnityEngine;
using Yarn;

public static class YarnUtility
{
    /// <summary>
    /// For every instruction immediately followed by an AddOption instruction, collects the string
    /// value of that earlier instruction's first operand. Names are gathered across all nodes and
    /// are not deduplicated.
    /// </summary>
    public static List<string> FindNodesWithOptions(YarnProgram programToUse)
    {
        var yarnProgram = programToUse.GetProgram();
        var yarnNodesWithOptions = new List<string>();

        foreach (var nodeName in yarnProgram.Nodes.Keys)
        {
            var node = yarnProgram.Nodes[nodeName];

            for (int i = 0; i < node.Instructions.Count - 1; i++)
            {
                var nextInstructionType = node.Instructions[i + 1];
                if (nextInstructionType.Opcode == Instruction.Types.OpCode.AddOption)
                {
                    var nextNodeName = node.Instructions[i].Operands[0].StringValue;
                    yarnNodesWithOptions.Add(nextNodeName);
                }
            }
        }

        return yarnNodesWithOptions;
    }

    /// <summary>
    /// Same scan as FindNodesWithOptions, but keyed on a following Stop instruction.
    /// </summary>
    public static List<string> FindTerminalNodes(YarnProgram programToUse) 
    {
        var yarnProgram = programToUse.GetProgram();
        var yarnTerminalNodes = new List<string>();

        foreach (var nodeName in yarnProgram.Nodes.Keys)
        {
            var node = yarnProgram.Nodes[nodeName];

            for (int i = 0; i < node.Instructions.Count - 1; i++)
            {
                var nextInstructionType = node.Instructions[i + 1];
                if (nextInstructionType.Opcode == Instruction.Types.OpCode.Stop)
                {
                    var nextNodeName = node.Instructions[i].Operands[0].StringValue;
                    yarnTerminalNodes.Add(nextNodeName);
                }
            }
        }

        return yarnTerminalNodes;
    }

    /// <summary>
    /// Returns an empty dictionary when the template has no variables. Templates are processed in
    /// order, and any deferred ones are retried once after the others exist. Afterwards the event
    /// must hold as many variables as the template declared, or an exception is thrown.
    /// </summary>
    public static Dictionary<string, DialogueVariable> SolidifyEventVariables(
        DialogueEventTemplate selectedEventTemplate,
        DialogueEvent selectedDialogueEvent,
        InventoryManager inventoryManager
    )
    {
        Dictionary<string, DialogueVariable> textVariables = new Dictionary<string, DialogueVariable>();
        var skippedTemplates = new List<DialogueVariableTemplates>();

        if (selectedEventTemplate.dialogueVariables == null)
        {
            return textVariables;
        }

        foreach (DialogueVariableTemplates variableTemplate in selectedEventTemplate.dialogueVariables)
        {
            SolidifyVariable(textVariables, variableTemplate, skippedTemplates, selectedDialogueEvent, inventoryManager);
        }

        foreach (var skippedTemplate in skippedTemplates)
        {
            SolidifyVariable(textVariables, skippedTemplate, skippedTemplates, selectedDialogueEvent, inventoryManager);
        }

        if (selectedEventTemplate.dialogueVariables.Count != selectedDialogueEvent.dialogueVariables.Count)
        {
            throw new Exception("Not all variables parsed properly for dialogue");
        }

        return textVariables;
    }

    /// <summary>
    /// Builds one variable from its template and records it on the event. Card and market-price
    /// variables also go into textVariables under their name, while ReputationFixed and MoneyFixed
    /// only set the amount and are recorded on the event alone. A market-price variable whose
    /// relative variable is not yet on the event goes into skippedTemplates and is not recorded.
    /// </summary>
    public static void SolidifyVariable(
        Dictionary<string, DialogueVariable> textVariables, 
        DialogueVariableTemplates variableTemplate,
        List<DialogueVariableTemplates> skippedTemplates,
        DialogueEvent selectedDialogueEvent,
        InventoryManager inventoryManager
    )
    {
        var variable = new DialogueVariable
        {
            type = variableTemplate.variableType,
            variableName = variableTemplate.variableName,
            variableText = "",
            tornCardName = variableTemplate.tornCardName
        };

        switch (variable.type)
        {
            case DialogueVariableType.Card:
                if (variableTemplate.cardFromPlayersInventory)
                {
                    var playerCards = inventoryManager.GetPlayerCards();
                    if (variableTemplate.mostExpensiveCardFromPlayersInventory)
                    {
                        // Picks the player's highest-priced card; First throws if the inventory is
                        // empty.
                        var card = playerCards.OrderByDescending(c => CardPriceManager.GetCardPrice(c)).First();
                        variable.card = card;
                        variable.variableText = card.card.LocalisedName;
                    } else
                    {
                        if (variableTemplate.potentialCardRarities != null && variableTemplate.potentialCardRarities.Count > 0)
                        {
                            // Optional rarity filter: a null or empty rarity list keeps every
                            // rarity.
                            playerCards.RemoveAll(c => !variableTemplate.potentialCardRarities.Contains(c.card.rarity));
                        }

                        var customerManager = ManagerUtility.GetManager<CustomerManager>();
                        // Cards already carried by a customer are excluded.
                        playerCards.RemoveAll((c) => customerManager.CustomerCarryingCard(c));

                        var backUpListForNoPreference = new List<Types.PhysicalCard>(playerCards);
                        playerCards = LatticeUtility.FilterCardsRelativeToGlobalEvents(playerCards);
                        // The list filtered by global events is used only when it holds more than
                        // two cards; otherwise the pick comes from the unfiltered copy.
                        var randomCard = RandomUtility.SelectRandomElementFromList(playerCards.Count > 2 ? playerCards : backUpListForNoPreference);
                        variable.card = randomCard;
                        variable.variableText = variable.card.card.LocalisedName;
                    }
                }
                else if (variableTemplate.randomReleasedCard)
                {
                    var cardsToSelect = CardLibraryManager.GetReleasedCards();

                    // Buy events drop cards whose mint, non-shiny price exceeds the player's
                    // balance.
                    if (selectedDialogueEvent.startingNode.Contains("Buy"))
                    {
                        decimal playerBalance = inventoryManager.GetBalance();
                        cardsToSelect.RemoveAll(c => CardPriceManager.GetCardPrice(c.id, Types.CardCondition.Mint, false) > playerBalance);
                    }

                    if (selectedDialogueEvent.startingNode.Contains("Trade"))
                    {
                        // Trade events take the first variable on the event that already has a
                        // card as the player's offer. They drop that same card and keep only cards
                        // whose mint price is within 8 of it, so a player card at 10 keeps prices
                        // strictly between 2 and 18.
                        Types.PhysicalCard playersCard = selectedDialogueEvent.dialogueVariables.FirstOrDefault(v => v.card != null)?.card;

                        if (playersCard != null) {
                            cardsToSelect.RemoveAll(c => c.id == playersCard.card.id);
                            decimal playersCardPrice = CardPriceManager.GetCardPrice(playersCard.card.id, Types.CardCondition.Mint, false);
                            float maxPriceDifference = 8f;
                            cardsToSelect.RemoveAll(c => Mathf.Abs((float)(CardPriceManager.GetCardPrice(c.id, Types.CardCondition.Mint, false) - playersCardPrice)) >= maxPriceDifference);
                        }
                    }

                    // If the buy or trade filters removed everything, the full released list is
                    // restored before the rarity filter runs.
                    if (cardsToSelect.Count == 0) {
                        cardsToSelect = CardLibraryManager.GetReleasedCards();
                    }

                    if (variableTemplate.potentialCardRarities != null && variableTemplate.potentialCardRarities.Count > 0)
                    {
                        cardsToSelect.RemoveAll(c => !variableTemplate.potentialCardRarities.Contains(c.rarity));
                    }

                    List<Types.Card> backupCards = new List<Types.Card>(cardsToSelect);
                    // About half the time the pool is narrowed by global events, otherwise by
                    // requests; the pre-filter copy is the fallback if that leaves nothing.
                    if (RandomUtility.Range(0.0f, 1.0f) > 0.5f) {
                        cardsToSelect = LatticeUtility.FilterCardsRelativeToGlobalEvents(cardsToSelect);
                    } else {
                        cardsToSelect = LatticeUtility.FilterCardsRelativeToRequests(cardsToSelect);
                    }

                    var randomCard = RandomUtility.SelectRandomElementFromList(cardsToSelect.Count > 0 ? cardsToSelect : backupCards);
                    variable.card = CardLibraryManager.GeneratePhysicalCard(randomCard, Types.CardCondition.Mint, CardPriceManager.GetCardPrice(randomCard.id, Types.CardCondition.Mint, false), false, variableTemplate.shinyCard, ManagerUtility.GetManager<GameTurnManager>().CurrentTurn);
                    variable.variableText = LocalisationUtility.GetLocalisation(randomCard.name);
                }
                else if (variableTemplate.legendaryCard)
                {
                    // Takes the first legendary whose unlock condition matches the template's;
                    // this variable holds a legendary card and leaves card unset.
                    variable.legendaryCard = ManagerUtility.GetManager<LegendaryCardManager>()
                        .legendaryCards
                        .FirstOrDefault(l => l.unlockCondition == variableTemplate.legendaryUnlockCondition);

                    variable.variableText = variable.legendaryCard.LocalisedName;
                }
                else
                {
                    // A fixed card from the template's id, generated in mint condition, not shiny,
                    // and priced at its mint price.
                    var card = CardLibraryManager.GetCardById(variableTemplate.cardId);
                    variable.card = CardLibraryManager.GeneratePhysicalCard(card, Types.CardCondition.Mint, CardPriceManager.GetCardPrice(card.id, Types.CardCondition.Mint, false), false, false, ManagerUtility.GetManager<GameTurnManager>().CurrentTurn);
                    variable.variableText = LocalisationUtility.GetLocalisation(card.name);
                }
                textVariables.Add(variable.variableName, variable);
                break;
            case DialogueVariableType.MoneyRangeOfMarketPrice:
                // A range of 0 to 0 is rejected outright.
                if (variableTemplate.rangeMin == 0 && variableTemplate.rangeMax == 0)
                {
                    throw new Exception("Error: RangeMin and RangeMax both set to 0");
                }

                // The relative variable is looked up among the variables already recorded on the
                // event, not in textVariables.
                var relativeVariable = selectedDialogueEvent.dialogueVariables.Find(d => d.variableName == variableTemplate.relativeVariable);

                if (relativeVariable != null)
                {
                    // The roll is a multiplier applied to the relative card's market price.
                    var amountToOffer = (decimal)(RandomUtility.Range(variableTemplate.rangeMin, variableTemplate.rangeMax));

                    // don't offer between 0.9x and 1.1x of the price, instead offer 2x or 0.5x
                    if (amountToOffer >= 0.9m && amountToOffer <= 1.1m)
                    {
                        // For example, a roll of 1.05 becomes 2.10 or 0.525.
                        amountToOffer *= RandomUtility.Range(0.0f, 1.0f) > 0.5f ? 2 : 0.5m;
                    }

                    var cardPrice = CardPriceManager.GetCardPrice(relativeVariable.card.card.id, relativeVariable.card.condition, relativeVariable.card.shiny);
                    // The price uses the card's own condition and shine; a price of 10.00 at
                    // multiplier 0.72 gives 7.20 after rounding to five cents.
                    variable.amount = MathUtilities.RoundToFiveCents(cardPrice * amountToOffer);
                    variable.variableText = ToTextUtilities.GetMoneyToString(variable.amount);
                    textVariables.Add(variable.variableName, variable);
                    
                    if (relativeVariable.card != null)
                    {
                        // The offered amount is stored on the relative card as its purchase price.
                        relativeVariable.card.purchasedAt = variable.amount;
                    }
                } else
                {
                    // Deferred to the second pass in SolidifyEventVariables; returning here keeps
                    // it off the event's list.
                    skippedTemplates.Add(variableTemplate);
                    return;
                }
             
                break;
            case DialogueVariableType.ReputationFixed:
                variable.amount = (decimal)variableTemplate.fixedAmount;
                break;
            case DialogueVariableType.MoneyFixed:
                variable.amount = (decimal)variableTemplate.fixedAmount;
                break;
            default:
                break;
        }

        selectedDialogueEvent.dialogueVariables.Add(variable);
    }

    /// <summary>
    /// Maps each dialogue-end special event to the UI state entered afterwards. Events without a
    /// dedicated screen return to RoomState, and an unmapped value throws.
    /// </summary>
    public static UIStateManager.UIStateType GetPostDialogueState(DialogueEndSpecialEvent dialogueEndSpecialEvent)
    {
        switch (dialogueEndSpecialEvent)
        {
            case DialogueEndSpecialEvent.Mail:
                return UIStateManager.UIStateType.MailState;
            case DialogueEndSpecialEvent.None:
                return UIStateManager.UIStateType.RoomState;
            case DialogueEndSpecialEvent.DeckComparison:
                return UIStateManager.UIStateType.DeckComparisonState;
            case DialogueEndSpecialEvent.GoToSeasonReward:
                return UIStateManager.UIStateType.SelectDecorationState;
            case DialogueEndSpecialEvent.GoToWeeklyGoalSelection:
                return UIStateManager.UIStateType.SelectSeasonGoalState;
            case DialogueEndSpecialEvent.Bounty:
                return UIStateManager.UIStateType.RoomState;
            case DialogueEndSpecialEvent.TriggerGiuseppeNotification:
                return UIStateManager.UIStateType.RoomState;
            case DialogueEndSpecialEvent.HarryBrainConvo:
                return UIStateManager.UIStateType.RoomState;
            case DialogueEndSpecialEvent.MarloweFinalBattleStart:
                return UIStateManager.UIStateType.TournamentBattleState;
            case DialogueEndSpecialEvent.MarloweFinalBattleEnd:
                return UIStateManager.UIStateType.RoomState;
            case DialogueEndSpecialEvent.MarloweWhiteLight:
                return UIStateManager.UIStateType.RoomState;
            case DialogueEndSpecialEvent.GiuseppePostTransformation:
                return UIStateManager.UIStateType.RoomState;
            case DialogueEndSpecialEvent.GoToTagSelection:
                return UIStateManager.UIStateType.SelectTagsState;
            case DialogueEndSpecialEvent.BoosterDraftDialogue:
                return UIStateManager.UIStateType.RoomState;
            case DialogueEndSpecialEvent.PostieLegendaryCard:
                return UIStateManager.UIStateType.ClaimLegendaryState;
            case DialogueEndSpecialEvent.UnlockBorracSo:
                return UIStateManager.UIStateType.ClaimLegendaryState;
            case DialogueEndSpecialEvent.UnlockBargainBin:
                return UIStateManager.UIStateType.RoomState;
            default:
                throw new Exception("Dialogue end special event type not supported: " + dialogueEndSpecialEvent.ToString());
        }
    }
}
