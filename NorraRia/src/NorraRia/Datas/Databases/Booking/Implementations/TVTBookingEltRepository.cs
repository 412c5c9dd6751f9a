/*
 * Reads, saves and deletes booking elements in the bookingElt table over SqlClient, opening a
 * fresh SqlConnection for each public call. UpdateCompleteAsync walks a whole booking tree
 * (buildings, then each building's rooms, floors, sensors and IPX800 devices) and passes its one
 * open connection to the building, room, floor and resource repositories, while the sensor and
 * IPX800 repositories are called without it. Each child is added when its id is 0 and updated when
 * its modifs flag is set, and pending deletion lists are emptied once every id in them is deleted.
 * Failures are logged through AjouteDebugSQL and the last message is kept in the shared error
 * field.
 */
using Microsoft.Extensions.Logging;
using System.Data;
using NorraRia.Datas.Databases.Buildings.Interfaces;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Sensors.Interfaces;

using Microsoft.Data.SqlClient;
using QuaviZo.sources;
using NorraRia.Datas.Databases.Resources.Interfaces;
using NorraRia.Datas.Databases.Booking.Interfaces;

namespace NorraRia.Datas.Databases.Booking.Implementations
{
	public class TVTBookingEltRepository : ITVTBookingEltRepository
	{
		/// <summary>
		/// Used by the delete and every write path; a null configured string is rejected in the
		/// constructor.
		/// </summary>
		private readonly string? _connectionString;
		/// <summary>
		/// Holds the same string as _connectionString and is used only by the read query.
		/// </summary>
		private readonly string? _connectionStringRead;
		private readonly Microsoft.Extensions.Logging.ILogger<TVTBookingEltRepository> _logger;
		private readonly IBatimentRepository _batimentRepository;
		private readonly IRoomRepository _roomRepository;
		private readonly IFloorRepository _floorRepository;
		private readonly ICapteurRepository _capteurRepository;
		private readonly IIPX800Repository _ipx800Repository;
		private readonly IRessourceRepository _ressourceRepository;
		/// <summary>
		/// Holds the message of the most recent failure in any method and is overwritten by each
		/// new one; concurrent calls on one instance share it.
		/// </summary>
		private string error = "";

		public TVTBookingEltRepository(ITVToolsConfiguration tvToolsConfiguration,
			Microsoft.Extensions.Logging.ILogger<TVTBookingEltRepository> logger,
			IBatimentRepository batimentRepository,
			IRoomRepository roomRepository,
			IFloorRepository floorRepository,
			ICapteurRepository capteurRepository,
			IIPX800Repository ipx800Repository,
			IRessourceRepository ressourceRepository)
		{
			this._connectionString = tvToolsConfiguration.ConnectionString ?? throw new ArgumentNullException(nameof(tvToolsConfiguration.ConnectionString));
			this._connectionStringRead = this._connectionString;
			this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
			this._batimentRepository = batimentRepository ?? throw new ArgumentNullException(nameof(batimentRepository));
			this._roomRepository = roomRepository ?? throw new ArgumentNullException(nameof(roomRepository));
			this._floorRepository = floorRepository ?? throw new ArgumentNullException(nameof(floorRepository));
			this._capteurRepository = capteurRepository ?? throw new ArgumentNullException(nameof(capteurRepository));
			this._ipx800Repository = ipx800Repository ?? throw new ArgumentNullException(nameof(ipx800Repository));
			this._ressourceRepository = ressourceRepository ?? throw new ArgumentNullException(nameof(ressourceRepository));
		}
		/// <summary>
		/// Every message goes out at error level, including the plain SQL traces from the update
		/// paths. The empty array supplies no format arguments.
		/// </summary>
		void AjouteDebugSQL(string message) { this._logger.LogError(message, new Exception[] { }); }



		/// <summary>
		/// With id 0 it returns every row of companyId; with any other id it returns only the row
		/// whose compteur equals id, and companyId is ignored. Rows come back ordered by filename.
		/// </summary>
		public async Task<List<TVTBookingElt>> GetTVTRoomBookingEltsAsync(int companyId, int id)
		{
			List<TVTBookingElt> tVTBookingElts = new List<TVTBookingElt>();

			using (var myConnection = new SqlConnection(this._connectionStringRead))
			{
				try
				{
					await myConnection.OpenAsync();
					string strsql;
					// The numbers are joined into the SQL text as decimal strings, so a negative
					// id such as -3 produces the literal -3.
					if (id == 0)
						strsql = "SELECT * FROM bookingElt WHERE ((bookingElt.company_ID)=" + companyId.ToString() + ") ORDER BY bookingElt.filename;";
					else
						strsql = "SELECT * FROM bookingElt WHERE ((bookingElt.compteur)=" + id.ToString() + ") ORDER BY bookingElt.filename;";

					using (SqlCommand myCommand = new SqlCommand(strsql, myConnection))
					{
						using (SqlDataReader myReader = await myCommand.ExecuteReaderAsync())
						{
							while (await myReader.ReadAsync())
							{
								TVTBookingElt TVTUser = new TVTBookingElt();

								// The ordinals 0 to 23 follow the column order of SELECT *, so
								// they only line up while the table keeps that column layout. A
								// NULL column leaves the matching field at the value the
								// TVTBookingElt constructor gives it.
								if (!myReader.IsDBNull(0)) TVTUser.idBElt = myReader.GetInt32(0);
								if (!myReader.IsDBNull(1)) TVTUser.company_ID = myReader.GetInt32(1);
								if (!myReader.IsDBNull(2)) TVTUser.filename = myReader.GetString(2);
								if (!myReader.IsDBNull(3)) TVTUser.mode = myReader.GetInt32(3);
								if (!myReader.IsDBNull(4)) TVTUser.mode1 = myReader.GetInt32(4);
								if (!myReader.IsDBNull(5)) TVTUser.Description = myReader.GetString(5);
								if (!myReader.IsDBNull(6)) TVTUser.nbreJours = myReader.GetInt32(6);
								if (!myReader.IsDBNull(7)) TVTUser.nbreJours1 = myReader.GetInt32(7);
								
								if (!myReader.IsDBNull(8)) TVTUser.url = myReader.GetString(8);
								if (!myReader.IsDBNull(9)) TVTUser.user = myReader.GetString(9);
								if (!myReader.IsDBNull(10)) TVTUser.password = myReader.GetString(10);

								if (!myReader.IsDBNull(11)) TVTUser.logoID = myReader.GetInt32(11);
								if (!myReader.IsDBNull(12)) TVTUser.logo = myReader.GetString(12);
								if (!myReader.IsDBNull(13)) TVTUser.calendarNum = myReader.GetInt32(13);
								if (!myReader.IsDBNull(14)) TVTUser.TVTKeyID = myReader.GetString(14);
								if (!myReader.IsDBNull(15)) TVTUser.TVTKeyRoomListG = myReader.GetString(15);

								if (!myReader.IsDBNull(16)) TVTUser.Flags1 = myReader.GetInt32(16);
								if (!myReader.IsDBNull(17)) TVTUser.Flags2 = myReader.GetInt32(17);
								if (!myReader.IsDBNull(18)) TVTUser.Param1 = myReader.GetString(18);
								if (!myReader.IsDBNull(19)) TVTUser.Param2 = myReader.GetString(19);
								if (!myReader.IsDBNull(20)) TVTUser.Param3 = myReader.GetString(20);
								if (!myReader.IsDBNull(21)) TVTUser.Param4 = myReader.GetString(21);
								if (!myReader.IsDBNull(22)) TVTUser.Param5 = myReader.GetString(22);
								if (!myReader.IsDBNull(23)) TVTUser.Param6 = myReader.GetString(23);

								tVTBookingElts.Add(TVTUser);
							}
						}
					}


					return (tVTBookingElts);
				}
				catch (Exception e)
				{
					// The list is built row by row, so a failure partway through the read still
					// returns the rows read before it, and no error reaches the caller.
					error = e.Message;
					AjouteDebugSQL(error);
				}
				return (tVTBookingElts);
			}
		}


		/// <summary>
		/// Runs with no transaction: the bookingElt row is deleted first, so if a later step fails
		/// the row stays deleted while its buildings may remain. Errors are logged under the update
		/// prefix and are not rethrown.
		/// </summary>
		public async Task DeleteAsync(int bookingEltId)
		{
			using (var myConnection = new SqlConnection(this._connectionString))
			{
				try
				{
					await myConnection.OpenAsync();
					string strsql = "DELETE FROM bookingElt WHERE (((bookingElt.Compteur)=" + bookingEltId.ToString() + "));";
					using (SqlCommand myCommand = new SqlCommand(strsql, myConnection))
					{
						await myCommand.ExecuteNonQueryAsync();

						List<int> sel = new List<int>();

						// The building rows are found only after their booking row is gone, by
						// matching Site.bookingElt; column 0 of each row is taken as the building
						// id and zero or NULL values are skipped.
						strsql = "SELECT * FROM Site WHERE ((Site.bookingElt)=" + bookingEltId.ToString() + ");";
						myCommand.CommandText = strsql;
						using (SqlDataReader myReader = await myCommand.ExecuteReaderAsync())
						{
							while (await myReader.ReadAsync())
							{
								int xy = 0;
								if (!myReader.IsDBNull(0)) xy = myReader.GetInt32(0);
								if (xy != 0)
									sel.Add(xy);
							}
							// The reader is closed before the loop because the building deletes
							// below run commands on this same connection, and without MARS a
							// SqlConnection allows only one open reader at a time.
							myReader.Close();

							if (sel.Count > 0)
							{
								for (int i = 0; i < sel.Count; i++)
								{
									// Passes the already open connection, so each building delete
									// runs on it.
									await this._batimentRepository.DeleteAsync(myConnection, sel[i]);
								}
							}
							return;
						}
					}

				}
				catch (Exception e)
				{
					error = e.Message;
					AjouteDebugSQL("TVTBookingUpdateSQL: error:" + error);
				}
			}
		}


		/// <summary>
		/// This saves the whole tree of a booking on one connection. Errors are logged and
		/// rethrown, so a caller sees that the save failed; the items not saved keep their
		/// modifs flag (or their id 0) for the next save.
		/// </summary>
		public async Task UpdateCompleteAsync(TVTBookingElt user, int companyId)
		{
			using (var myConnection = new SqlConnection(this._connectionString))
			{
				// Logs every save at error level, whether or not it later fails.
				AjouteDebugSQL("TVTBookingUpdateSQL: " + user.filename);
				try
				{
					await myConnection.OpenAsync();

					// A booking with idBElt 0 takes the insert path: AddAsync sets idBElt from the
					// new row, and AddAllAsync then receives the whole booking so it can link the
					// buildings to that id.
					if (user.idBElt == 0)
					{
						await AddAsync(myConnection, user, companyId);
						user.modifs = false;
						if (user.Batiments != null && user.Batiments.Count > 0)
						{
							await this._batimentRepository.AddAllAsync(myConnection, user);
						}
						// The insert path ends here, so deleteBatiments and the per-building
						// deletion lists are not processed for a new booking.
						return;
					}

					// bookingElt 
					if (user.modifs)
					{
						// The bookingElt row itself is rewritten only when modifs is set; an
						// unchanged booking still has its children walked below.
						await UpdateAsync(myConnection, user);
						user.modifs = false;
					}

					// Batiment
					if (user.Batiments != null && user.Batiments.Count > 0)
					{
						for (int i = 0; i < user.Batiments.Count; i++)
						{
							Batiment bat = user.Batiments[i];
							AjouteDebugSQL($"TVTBookingUpdateSQL bat: id={bat.id} name={bat.name} modifs={bat.modifs} param1={bat.Param1}");
							// A new building is only inserted under user.idBElt. Its rooms,
							// floors, sensors and devices are not visited in this pass because
							// they are handled only in the else branch.
							if (bat.id == 0)
							{
								await this._batimentRepository.AddAsync(myConnection, bat, user.idBElt);
								bat.modifs = false;
							}
							else
							{
								if (bat.modifs)
								{
									await this._batimentRepository.UpdateAsync(myConnection, bat);
									bat.modifs = false;
								}

								if (bat.Rooms != null && bat.Rooms.Count > 0)
								{
									for (int j = 0; j < bat.Rooms.Count; j++)
									{
										Room room = bat.Rooms[j];
										// An update clears the modifs flag only once it is done: if
										// the repository call throws, the catch below logs and
										// rethrows, and the item stays marked for the next save.
										if (room.id == 0)
										{
											// The flag is cleared and the room is linked to its
											// building through site before the insert, so a new
											// room always carries the id of an existing building.
											room.modifs = false;
											room.site = bat.id;
											await this._roomRepository.AddAsync(myConnection, room);
										}
										else if (room.modifs)
										{
											await this._roomRepository.UpdateAsync(myConnection, room);
											room.modifs = false;
										}
									}
								}
								// Each deletion list is replaced with an empty one only after
								// every id in it has been deleted; if one delete throws, the whole
								// list is kept and the next save sends all of its ids again,
								// including those already removed.
								if (bat.deletedRessources != null && bat.deletedRessources.Count > 0)
								{
									for (int j = 0; j < bat.deletedRessources.Count; j++)
									{
										await this._ressourceRepository.DeleteAsync(myConnection, bat.deletedRessources[j]);
									}
									bat.deletedRessources = new List<int>();
								}
								if (bat.deletedRooms != null && bat.deletedRooms.Count > 0)
								{
									for (int j = 0; j < bat.deletedRooms.Count; j++)
									{
										await this._roomRepository.DeleteAsync(myConnection, bat.deletedRooms[j]);
									}
									bat.deletedRooms = new List<int>();
								}


								if (bat.Floors != null && bat.Floors.Count > 0)
								{
									for (int j = 0; j < bat.Floors.Count; j++)
									{
										Floor floor = bat.Floors[j];
										if (floor.id == 0)
										{
											// As with rooms, a new floor is tied to its building
											// through idBat before the insert.
											floor.modifs = false;
											floor.idBat = bat.id;
											await this._floorRepository.AddAsync(myConnection, floor);
										}
										else if (floor.modifs)
										{
											await this._floorRepository.UpdateAsync(myConnection, floor);
											floor.modifs = false;
										}
									}
								}

								if (bat.deletedFloors != null && bat.deletedFloors.Count > 0)
								{
									for (int j = 0; j < bat.deletedFloors.Count; j++)
									{
										await this._floorRepository.DeleteAsync(myConnection, bat.deletedFloors[j]);
									}
									bat.deletedFloors = new List<int>();
								}

								// Set when any sensor is created or updated or any sensor deletion
								// runs. For example, one sensor with modifs set and no deletions
								// gives one UpdateAsync and one timestamp call, while a building
								// with no sensor changes gives none.
								bool capteursModifies = false;
								if (bat.capteurs != null && bat.capteurs.Count > 0)
								{
									for (int j = 0; j < bat.capteurs.Count; j++)
									{
										QuaviZo.sources.capteur capteur = bat.capteurs[j];
										if (capteur.id == 0)
										{
											capteur.modifs = false;
											capteur.batID = bat.id;
											// Sensor calls do not take myConnection, so they run
											// on whatever connection the sensor repository uses,
											// apart from the rest of this save. The new id comes
											// from the value that CreateAsync returns.
											capteur.id = await this._capteurRepository.CreateAsync(capteur);
											capteursModifies = true;
										}
										else if (capteur.modifs)
										{
											await this._capteurRepository.UpdateAsync(capteur);
											capteur.modifs = false;
											capteursModifies = true;
										}
									}
								}
								if (bat.deletedCapteurs != null && bat.deletedCapteurs.Count > 0)
								{
									for (int j = 0; j < bat.deletedCapteurs.Count; j++)
									{
										await this._capteurRepository.DeleteAsync(bat.deletedCapteurs[j]);
									}
									bat.deletedCapteurs = new List<int>();
									capteursModifies = true;
								}
								if (capteursModifies)
								{
									// Runs once per building after all sensor changes, not once
									// per changed sensor.
									await this._batimentRepository.UpdateCapteurLastModifiedAsync(bat.id);
								}
								if (bat.IPX800s != null && bat.IPX800s.Count > 0)
								{
									for (int j = 0; j < bat.IPX800s.Count; j++)
									{
										QuaviZo.sources.IPX800 iPX800 = bat.IPX800s[j];
										if (iPX800.id == 0)
										{
											iPX800.modifs = false;
											iPX800.batimentId = bat.id;
											// Like sensors, IPX800 devices are written without
											// this connection, and the new id is taken from the
											// value that CreateAsync returns.
											iPX800.id = await this._ipx800Repository.CreateAsync(iPX800);
										}
										else if (iPX800.modifs)
										{
											await this._ipx800Repository.UpdateAsync(iPX800);
											iPX800.modifs = false;
										}

									}
								}
								if (bat.deletedIPX800s != null && bat.deletedIPX800s.Count > 0)
								{
									for (int j = 0; j < bat.deletedIPX800s.Count; j++)
									{
										await this._ipx800Repository.DeleteAsync(bat.deletedIPX800s[j]);
									}
									bat.deletedIPX800s = new List<int>();
								}
							}
						}
					}
					// Buildings removed from the booking are deleted last, after every remaining
					// building has been saved.
					if (user.deleteBatiments != null && user.deleteBatiments.Count > 0)
					{
						for (int i = 0; i < user.deleteBatiments.Count; i++)
						{
							await this._batimentRepository.DeleteAsync(myConnection, user.deleteBatiments[i]);

						}
						user.deleteBatiments = new List<int>();
					}
				}
				catch (Exception ex)
				{
					error = ex.Message;
					AjouteDebugSQL("TVTBookingUpdateSQL: error:" + error);
					// Rethrown so the caller learns the save failed; items saved before the
					// failure stay written, because nothing here runs in a transaction.
					throw;
				}
			}
		}

		/// <summary>
		/// Opens its own connection for the overload below. That overload logs and rethrows, and
		/// this wrapper logs again without rethrowing, so one failure gives two log entries and a
		/// task that completes normally.
		/// </summary>
		public async Task UpdateAsync(TVTBookingElt user)
		{
			using (var myConnection = new SqlConnection(this._connectionString))
			{
				try
				{
					await myConnection.OpenAsync();
					await UpdateAsync(myConnection, user);
				}
				catch (Exception ex)
				{
					error = ex.Message;
					AjouteDebugSQL("TVTBookingUpdateSQL: error:" + error);
				}
			}
		}


		/// <summary>
		/// The caller owns myConnection and must open it first. If idBElt matches no Compteur,
		/// including 0, the statement changes no row and raises no error.
		/// </summary>
		public async Task UpdateAsync(SqlConnection myConnection, TVTBookingElt user)
		{
			try
			{
				string strsql;

				strsql = "UPDATE bookingElt SET bookingElt.[filename]=@filename";
				// Integer fields are written as quoted literals such as '3', which SQL Server
				// converts to the column's numeric type; text fields go through the parameters
				// bound below.
				strsql += ",bookingElt.[mode]='" + user.mode.ToString() + "'";
				strsql += ",bookingElt.[mode1]='" + user.mode1.ToString() + "'";
				strsql += ",bookingElt.[Description]=@Description";
				strsql += ",bookingElt.[nbreJours]='" + user.nbreJours.ToString() + "'";
				strsql += ",bookingElt.[nbreJours1]='" + user.nbreJours1.ToString() + "'";
				strsql += ",bookingElt.[url]=@url";
				strsql += ",bookingElt.[user]=@user";
				strsql += ",bookingElt.[password]=@password";
				strsql += ",bookingElt.[logoID]='" + user.logoID.ToString() + "'";
				strsql += ",bookingElt.[logo]=@logo";
				strsql += ",bookingElt.[calendarNum]='" + user.calendarNum.ToString() + "'";
				strsql += ",bookingElt.[TVTKeyID]=@TVTKeyID";
				strsql += ",bookingElt.[TVTKeyRoomListG]=@TVTKeyRoomListG";
				strsql += ",bookingElt.[Flags1]='" + user.Flags1.ToString() + "'";
				strsql += ",bookingElt.[Flags2]='" + user.Flags2.ToString() + "'";
				strsql += ",bookingElt.[Param1]=@Param1";
				strsql += ",bookingElt.[Param2]=@Param2";
				strsql += ",bookingElt.[Param3]=@Param3";
				strsql += ",bookingElt.[Param4]=@Param4";
				strsql += ",bookingElt.[Param5]=@Param5";
				strsql += ",bookingElt.[Param6]=@Param6";
				strsql += " WHERE ((bookingElt.Compteur)=" + user.idBElt.ToString() + ");";

				// The logged text holds only the @ placeholders, so the bound values, including
				// the password, do not appear in the log.
				AjouteDebugSQL("TVTBookingEltUpdate:" + strsql);

				using (SqlCommand myCommand = new SqlCommand(strsql, myConnection))
				{
					// Each bound value must be non-null, because SqlClient treats a parameter
					// whose Value is a C# null as not supplied and the statement fails. Writing a
					// SQL NULL needs DBNull.Value.
					myCommand.Parameters.Add("@filename", SqlDbType.NVarChar, 255).Value = user.filename;

					myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.Description;

					myCommand.Parameters.Add("@url", SqlDbType.NVarChar, 255).Value = user.url;
					myCommand.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user;
					myCommand.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password;
					myCommand.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo;

					myCommand.Parameters.Add("@TVTKeyID", SqlDbType.NVarChar, 255).Value = user.TVTKeyID;
					myCommand.Parameters.Add("@TVTKeyRoomListG", SqlDbType.NVarChar, 255).Value = user.TVTKeyRoomListG;
					myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
					myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
					myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
					myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
					myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;

					// Param6 is bound as Text, while Param1 to Param5 use NVarChar with a size of
					// 4000.
					myCommand.Parameters.Add("@Param6", SqlDbType.Text).Value = user.Param6;

					await myCommand.ExecuteNonQueryAsync();
				}
				return;
			}
			catch (Exception ex)
			{
				error = ex.Message;
				AjouteDebugSQL("TVTBookingEltUpdate: error:" + error);
				throw;
			}
		}

		/// <summary>
		/// On success, idBElt is set to the new row's identity. On failure, the error is logged
		/// and rethrown, so idBElt keeps its old value.
		/// </summary>
		public async Task AddAsync(SqlConnection myConnection, TVTBookingElt user, int companyId)
		{
			// The company comes from the companyId argument, not from user.company_ID. The caller
			// supplies an open connection that the identity query below reuses.
			try
			{
				string strsql = "INSERT INTO bookingElt([company_ID],[filename],[mode],[mode1],[Description],[nbreJours],[nbreJours1],[url],[user],[password],[logoID],[logo],[calendarNum],[TVTKeyID],[TVTKeyRoomListG],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5],[Param6]) VALUES (";
				// The values follow the order of the column list above, one for each of its 23
				// columns, so adding a column means changing both lists in the same place.
				strsql += "'" + companyId.ToString() + "',";
				strsql += "@filename,";
				strsql += "'" + user.mode.ToString() + "',";
				strsql += "'" + user.mode1.ToString() + "',";
				strsql += "@Description,";
				strsql += "'" + user.nbreJours.ToString() + "',";
				strsql += "'" + user.nbreJours1.ToString() + "',";
				strsql += "@url,";
				strsql += "@user,";
				strsql += "@password,";
				strsql += "'" + user.logoID.ToString() + "',";
				strsql += "@logo,";
				strsql += "'" + user.calendarNum.ToString() + "',";
				strsql += "@TVTKeyID,";
				strsql += "@TVTKeyRoomListG,";
				strsql += "'" + user.Flags1.ToString() + "',";
				strsql += "'" + user.Flags2.ToString() + "',";
				strsql += "@Param1,";
				strsql += "@Param2,";
				strsql += "@Param3,";
				strsql += "@Param4,";
				strsql += "@Param5,";
				strsql += "@Param6);";


				using (SqlCommand myCommand = new SqlCommand(strsql, myConnection))
				{
					myCommand.Parameters.Add("@filename", SqlDbType.NVarChar, 255).Value = user.filename;
					myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.Description;
					myCommand.Parameters.Add("@url", SqlDbType.NVarChar, 255).Value = user.url;
					myCommand.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user;
					myCommand.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password;
					myCommand.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo;
					myCommand.Parameters.Add("@TVTKeyID", SqlDbType.NVarChar, 255).Value = user.TVTKeyID;
					myCommand.Parameters.Add("@TVTKeyRoomListG", SqlDbType.NVarChar, 255).Value = user.TVTKeyRoomListG;

					myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
					myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
					myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
					myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
					myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
					myCommand.Parameters.Add("@Param6", SqlDbType.Text).Value = user.Param6;

					await myCommand.ExecuteNonQueryAsync();

					// The command and its bound parameters are reused, and only the text changes.
					// @@Identity gives the last identity value created in this connection's
					// session, which is why it must run on the same connection right after the
					// insert.
					myCommand.CommandText = "Select @@Identity";
					var identity = await myCommand.ExecuteScalarAsync();
					// Convert.ToInt32 turns the numeric scalar into an int, so a new row with
					// identity 57 sets idBElt to 57.
					user.idBElt = Convert.ToInt32(identity);
				}
			}
			catch (Exception ex)
			{
				error = ex.Message;
				AjouteDebugSQL("TVTBookingEltAddSQL error: " + ex.Message);
				// Rethrown so UpdateCompleteAsync stops before AddAllAsync can run with an idBElt
				// still at 0.
				throw;
			}
		}
	}
}
