/*
 * Writes three semicolon-separated CSV tables of how available telemetry variables, LED events and
 * FIA flags are for each simulator. Each table is built as a list of columns. The first column
 * holds row labels; after it comes one column per Sim_ID whose dictionary from GlobalData is not
 * null, with the sim name as its header cell and one status cell per row. The tables are then
 * transposed into text row by row and written to DataAvailability.csv, DataAvailability_LED.csv
 * and DataAvailability_FIA_Flag.csv in dirPath, replacing existing files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;

namespace Race_Hub_Scripts.Services.Helpers
{
	public static class PrintAvailability
	{
		public static void Print(string dirPath)
		{
			List<column> variableData = new List<column>();
			{
				column dataRow = new();
				// The label column has no header cell and starts at None, while each sim column
				// has a header cell and starts at SPD. The transpose indexes every column by this
				// column's count, so the two counts must match.
				for (KeyShort k = KeyShort.None; k < KeyShort.Num_Variables; k++)
				{
					// The excluded range is inclusive at both ends and is skipped identically in
					// the sim columns so rows stay aligned.
					if (k >= KeyShort.OverallPositionByClass &&
					    k <= KeyShort.LegalTyreCompoundsBitflag) // do not export these as they are not needed
					{
						continue;
					}

					dataRow.list.Add(k + ";");
				}

				variableData.Add(dataRow);
			}
			List<column> columnLedData = new List<column>();
			{
				column dataRow = new();
				// An empty first cell leaves the top-left corner blank, lining up with the
				// sim-name header in every other column.
				dataRow.list.Add(";");
				for (LED_EventNew k = LED_EventNew.OSP; k < LED_EventNew.NumberOfLEDEvents; k++)
				{
					dataRow.list.Add(k + ";");
				}

				columnLedData.Add(dataRow);
			}
			List<column> columnFlagData = new List<column>();
			{
				column dataRow = new();
				dataRow.list.Add(";");
				for (FIA_Flags k = FIA_Flags.GreenFlag; k < FIA_Flags.NumberOfFlags; k++)
				{
					dataRow.list.Add(k + ";");
				}

				columnFlagData.Add(dataRow);
			}

			for (Sim_ID j = Sim_ID.AC; j < Sim_ID.NumberOfSimIDs; j++)
			{
				Dictionary<KeyShort, availableNew>
					availability = GlobalData.GetDataDictionary(j); 
				Dictionary<LED_EventNew, availableNew>
					availableledEvents = GlobalData.GetLEDDictionary(j);
				Dictionary<FIA_Flags, availableNew>
					availabeFIA = GlobalData.GetFlagDictionary(j);
				// A sim is skipped only when all three dictionaries are null. Otherwise each table
				// gets a column only from its own non-null dictionary, so a sim can appear in one
				// file and not another.
				if (availability != null || availableledEvents != null || availabeFIA != null)
				{
					////////////////////////////////////////////////////    data    ////////////////////////////////////////////////


					column dataRow = new();
					dataRow.list.Add(j + ";");
					if (availability != null)
					{
						for (KeyShort k = KeyShort.SPD; k < KeyShort.Num_Variables; k++)
						{
							if (k >= KeyShort.OverallPositionByClass &&
							    k <= KeyShort.LegalTyreCompoundsBitflag) // do not export these as they are not needed
							{
								continue;
							}

							string status;
							// A key missing from the dictionary prints "NA", distinct from an
							// explicit No. Enum values without a named case also print "No".
							if (availability.ContainsKey(k))
							{
								availableNew availableStatus = availability[k];

								status = availableStatus switch
								{
									availableNew.No => "No",
									availableNew.On => "Yes",
									availableNew.CarDepending => "CarDep",
									availableNew.TrackDepending => "TrackDep",
									availableNew.SessionDepending => "SessionDep",
									_ => "No"
								};
							}
							else
							{
								status = "NA";
							}

							dataRow.list.Add(status + ";");
						}
					}

					if (availability != null) variableData.Add(dataRow);


					///////////////////////////////////////////     Led       /////////////////////////////////////
					dataRow = new();
					dataRow.list.Add(j + ";");

					if (availableledEvents != null)
					{
						for (LED_EventNew k = LED_EventNew.OSP; k < LED_EventNew.NumberOfLEDEvents; k++)
						{
							string status;
							if (availableledEvents.ContainsKey(k))
							{
								availableNew availableStatus = availableledEvents[k];

								status = availableStatus switch
								{
									availableNew.No => "No",
									availableNew.On => "Yes",
									availableNew.CarDepending => "CarDep",
									availableNew.TrackDepending => "TrackDep",
									availableNew.SessionDepending => "SessionDep",
									_ => "No"
								};
							}
							else
							{
								status = "NA";
							}

							dataRow.list.Add(status + ";");
						}
					}

					if (availableledEvents != null) columnLedData.Add(dataRow);

					/////////////////////////////////////////    FIA Flags     ///////////////////////////////////////
					dataRow = new();
					dataRow.list.Add(j + ";");

					if (availabeFIA != null)
					{
						for (FIA_Flags k = FIA_Flags.GreenFlag; k < FIA_Flags.NumberOfFlags; k++)
						{
							string status;
							if (availabeFIA.ContainsKey(k))
							{
								availableNew availableStatus = availabeFIA[k];

								status = availableStatus switch
								{
									availableNew.No => "No",
									availableNew.On => "Yes",
									availableNew.CarDepending => "CarDep",
									availableNew.TrackDepending => "TrackDep",
									availableNew.SessionDepending => "SessionDep",
									_ => "No"
								};
							}
							else
							{
								status = "NA";
							}

							dataRow.list.Add(status + ";");
						}
					}

					if (availabeFIA != null) columnFlagData.Add(dataRow);
				}
			}


			// Build output string
			string output = "";
			// Transposes columns into lines. With columns [labels, AC, X], line j is labels[j] +
			// AC[j] + X[j] plus a newline. Every cell already ends with ';', so each line ends
			// with a trailing separator.
			for (int j = 0; j < variableData[0].list.Count; j++)
			{
				for (int i = 0; i < variableData.Count; i++)
				{
					output += variableData[i].list[j];
				}

				output += Environment.NewLine;
			}

			// The trailing slash is needed because the file names below are appended by plain
			// concatenation.
			dirPath = Misc.AddDirSlash(dirPath);
			if (!Directory.Exists(dirPath))
			{
				Directory.CreateDirectory(dirPath);
			}

			string fileName = dirPath + "DataAvailability.csv";
			if (File.Exists(fileName))
			{
				File.Delete(fileName);
			}

			File.WriteAllText(fileName, output);

			output = "";
			for (int j = 0; j < columnLedData[0].list.Count; j++)
			{
				for (int i = 0; i < columnLedData.Count; i++)
				{
					output += columnLedData[i].list[j];
				}

				output += Environment.NewLine;
			}

			fileName = dirPath + "DataAvailability_LED.csv";
			if (File.Exists(fileName))
			{
				File.Delete(fileName);
			}

			File.WriteAllText(fileName, output);

			output = "";
			for (int j = 0; j < columnFlagData[0].list.Count; j++)
			{
				for (int i = 0; i < columnFlagData.Count; i++)
				{
					output += columnFlagData[i].list[j];
				}

				output += Environment.NewLine;
			}

			fileName = dirPath + "DataAvailability_FIA_Flag.csv";
			if (File.Exists(fileName))
			{
				File.Delete(fileName);
			}

			File.WriteAllText(fileName, output);
		}

		/// <summary>
		/// One CSV column: list[j] is the cell for row j, already terminated by ';'.
		/// </summary>
		private class column
		{
			public List<string> list = new();
		}
	}
}
