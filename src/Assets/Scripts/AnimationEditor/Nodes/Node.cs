/*
 * Base tutorial step, stored as an asset. Activating it can save progress to the server, reports
 * analytics events parsed from stepName, and then advances the profile's current tutorial step by
 * one. Subclasses extend ActivateStep and override GetTutorialData to give their payload to the
 * UI.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Cards;
using Cards.Metagame;
using Fabric.Answers;
using UnityEngine;

namespace Assets.Scripts.AnimationEditor.Nodes
{
	public class Node : ScriptableObject, ITutorialStep
	{
		private const int MAX_FABRIC_EVENTS = 10;

		public bool isSaveOnServer;

		public Rect rect;

		public bool isShowConditions;

		public Condition[] conditions;

		public NodeType nodeType;

		public string stepName;

		public virtual void ActivateStep()
		{
			if (isSaveOnServer)
			{
				TutorialLogic.SaveTutorialStep();
			}

			if (!string.IsNullOrEmpty(stepName))
			{
				// stepName is parsed as "N.rest" or "N.Mk.rest": group 1 is N, group 3 is k when
				// present, and group 4 is the trailing name.
				Regex regex = new Regex(@"(\d+)\.(M(\d+)\.)?(.*)");

                Match match = regex.Match(stepName);

                if (match.Success && match.Groups.Count == 5)
                {
                    string mainStepName = match.Groups[4].Value;
                    {
                        int mainStep;
                        if (!string.IsNullOrEmpty(match.Groups[3].Value) && int.TryParse(match.Groups[3].Value, out mainStep))
                        {

                            Debug.Log("Tutorial step main: " + mainStep + "." + mainStepName);

                            Answers.LogCustom("TutorialStep", new Dictionary<string, object>()
                                {
                                    {"StepName", mainStep + "." + mainStepName}
                                });
                        }

						int step;
						if (int.TryParse(match.Groups[1].Value, out step))
						{
							// Additional events are split into buckets of MAX_FABRIC_EVENTS steps:
							// steps 1 to 10 log to TutorialStepAdditional1 and step 11 to
							// TutorialStepAdditional2.
							Answers.LogCustom("TutorialStepAdditional" + ((step - 1) / MAX_FABRIC_EVENTS + 1), new Dictionary<string, object>()
							{
								{ "StepName", stepName }
							});

							Debug.Log("Tutorial step additional " + ((step - 1) / MAX_FABRIC_EVENTS + 1) + ": " + stepName);
						}
					}
				}
			}

			// The increment comes last, so the SaveTutorialStep call above sends the step value
			// from before this increment.
			PlayerProfile.Instance.profileData.currentTutorialStep++;
		}

		public virtual object GetTutorialData()
		{
			return null;
		}
	}
}
