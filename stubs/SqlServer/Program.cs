// Stand-in for Microsoft SQL Server (not available here): speaks TDS to SqlClient and runs statements on PostgreSQL.
using System.Data;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

class Server
{
	static readonly string Cs = Environment.GetEnvironmentVariable("PG_CONNECTION") ?? "Host=127.0.0.1;Username=postgres;Password=postgres;Database=backoffice";
	static readonly string Db = new NpgsqlConnectionStringBuilder(Cs).Database;
	static readonly DateTime T0 = new(1900, 1, 1);
	static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
	static readonly Regex CreateProc = new(@"^(?:\s*--[^\n]*\n)*\s*create\s+proc(?:edure)?\s+([\w.\[\]]+)(.*?)\bas\b(.*)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
	const string Setup = @"create function isnull(anycompatible, anycompatible) returns anycompatible language sql immutable as 'select coalesce($1, $2)';
create function getdate() returns timestamp language sql as 'select localtimestamp';
create operator + (leftarg = text, rightarg = text, function = textcat);
create table tds_procs (name text primary key, params text, body text)";

	NpgsqlConnection pg;
	readonly MemoryStream o = new();
	readonly BinaryWriter w;
	int aff;
	bool more;

	Server() { w = new BinaryWriter(o); }

	static void Main(string[] args)
	{
		var b = new NpgsqlConnectionStringBuilder(Cs) { Database = "postgres" };
		bool fresh;
		using (var c = new NpgsqlConnection(b.ConnectionString))
		{
			c.Open();
			var q = new NpgsqlCommand("select 1 from pg_database where datname = @d", c);
			q.Parameters.AddWithValue("d", Db);
			fresh = q.ExecuteScalar() == null;
			if (fresh) new NpgsqlCommand($"create database \"{Db.Replace("\"", "\"\"")}\"", c).ExecuteNonQuery();
		}
		if (fresh)
		{
			var s = new Server();
			s.Batch(Setup);
			foreach (var f in (args.Length > 0 ? Directory.GetFiles(args[0], "*.sql") : []).Order(StringComparer.Ordinal))
				foreach (var sql in Regex.Split(File.ReadAllText(f), @"^\s*go\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
					if (sql.Trim() != "")
						try { s.Batch(sql); } catch (Exception e) { Console.Error.WriteLine($"{f}: {Msg(e)}"); }
			s.pg.Dispose();
		}
		int port = int.Parse(Environment.GetEnvironmentVariable("SQLSERVER_PORT") ?? "1433");
		var l = new TcpListener(IPAddress.Loopback, port);
		l.Start();
		Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port} (PostgreSQL database {Db})");
		while (true)
		{
			var c = l.AcceptTcpClient();
			new Thread(() => new Server().Serve(c)).Start();
		}
	}

	static string Msg(Exception e) => e is PostgresException p ? p.MessageText : e.Message;
	static string Str(BinaryReader r, int n) => Encoding.Unicode.GetString(r.ReadBytes(n * 2));
	static string Name(string s) => Regex.Replace(s.Replace("[", "").Replace("]", ""), @"^dbo\.", "", RegexOptions.IgnoreCase);

	void Serve(TcpClient client)
	{
		using var ns = client.GetStream();
		try
		{
			while (true)
			{
				var h = new byte[8];
				var m = new MemoryStream();
				do
				{
					ns.ReadExactly(h);
					var p = new byte[(h[2] << 8 | h[3]) - 8];
					ns.ReadExactly(p);
					m.Write(p);
				} while ((h[1] & 1) == 0);
				var d = m.ToArray();
				var r = new BinaryReader(new MemoryStream(d));
				more = false;
				if (h[0] == 0x12) w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 255, 16, 0, 0, 0, 0, 0, 2 });
				else if (h[0] == 0x10) Login(d);
				else if (h[0] == 1) Run(0xFD, () => Batch(Encoding.Unicode.GetString(d, BitConverter.ToInt32(d), d.Length - BitConverter.ToInt32(d))));
				else if (h[0] == 3) Rpc(d, r);
				else Run(0xFD, () => throw new Exception($"Unsupported request type {h[0]}"));
				Send(ns);
			}
		}
		catch { }
		finally { pg?.Dispose(); client.Dispose(); }
	}

	void Send(Stream s)
	{
		var d = o.ToArray();
		o.SetLength(0);
		for (int i = 0, id = 1; ; i += 4088)
		{
			int n = Math.Min(4088, d.Length - i);
			bool last = i + n >= d.Length;
			s.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, (byte)id++, 0 });
			s.Write(d, i, n);
			if (last) break;
		}
	}

	void Tok(byte t, Action a)
	{
		w.Write(t);
		long p = o.Position;
		w.Write((short)0);
		a();
		long e = o.Position;
		o.Position = p;
		w.Write((ushort)(e - p - 2));
		o.Position = e;
	}

	void BV(string s) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }
	void Done(byte t, int st, int cmd, long n) { w.Write(t); w.Write((short)st); w.Write((short)cmd); w.Write(n); }

	/// <summary>
	/// Any login is accepted and the user name and password in the packet are never checked, unlike
	/// SQL Server, which authenticates them.
	/// </summary>
	void Login(byte[] d)
	{
		Tok(0xE3, () => { w.Write((byte)1); BV(Db); BV("master"); });
		Tok(0xE3, () => w.Write(new byte[] { 7, 5, 9, 4, 0xD0, 0, 0x34, 0 }));
		Tok(0xAD, () => { w.Write((byte)1); w.Write(new[] { d[7], d[6], d[5], d[4] }); BV("Microsoft SQL Server"); w.Write(new byte[] { 16, 0, 0, 0 }); });
		Done(0xFD, 0, 0, 0);
	}

	// Runs one batch or RPC; ends it with DONE/DONEPROC carrying the rows that inserts/updates/deletes affected, or an ERROR.
	void Run(byte tok, Action a)
	{
		aff = -1;
		int st;
		try { a(); st = aff < 0 ? 0 : 0x10; }
		catch (Exception e)
		{
			var m = Msg(e);
			// Every failure is reported as error number 50000 carrying the PostgreSQL message
			// text, whatever went wrong, unlike SQL Server, whose errors carry their own numbers.
			Tok(0xAA, () => { w.Write(50000); w.Write((byte)1); w.Write((byte)16); w.Write((short)m.Length); w.Write(Encoding.Unicode.GetBytes(m)); BV(Db); BV(""); w.Write(1); });
			st = 2;
		}
		Done(tok, st | (more ? 1 : 0), 0xC5, Math.Max(aff, 0));
	}

	void Rpc(byte[] d, BinaryReader r)
	{
		var s = r.BaseStream;
		s.Position = r.ReadInt32();
		while (s.Position < s.Length)
			Run(0xFE, () =>
			{
				more = false;
				try
				{
					int n = r.ReadUInt16();
					var name = n == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : Name(Str(r, n));
					r.ReadUInt16();
					var ps = new List<(string n, object v)>();
					while (s.Position < s.Length && d[s.Position] < 0x80) ps.Add(Param(r));
					if (s.Position < s.Length) { r.ReadByte(); more = s.Position < s.Length; }
					if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)) Exec((string)ps[0].v, ps.Skip(2).ToList(), 0xFF);
					else Call(name, ps);
				}
				catch { if (!more) s.Position = s.Length; throw; }
			});
	}

	(string, object) Param(BinaryReader r)
	{
		var name = Str(r, r.ReadByte());
		r.ReadByte();
		byte t = r.ReadByte();
		byte[] b = null;
		object v = null;
		switch (t)
		{
			case 0x26: case 0x68: case 0x6D: case 0x6F:
				r.ReadByte();
				b = r.ReadBytes(r.ReadByte());
				int n = b.Length;
				if (n == 0) break;
				v = t switch
				{
					0x68 => b[0] != 0,
					0x6D => n == 4 ? (double)(decimal)BitConverter.ToSingle(b) : BitConverter.ToDouble(b),
					0x6F when n == 4 => T0.AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2)),
					0x6F => T0.AddDays(BitConverter.ToInt32(b)).AddTicks(BitConverter.ToUInt32(b, 4) * 100000L / 3),
					_ => n == 8 ? BitConverter.ToInt64(b) : n == 4 ? (object)BitConverter.ToInt32(b) : n == 2 ? BitConverter.ToInt16(b) : (short)b[0]
				};
				break;
			case 0x6A: case 0x6C:
				r.ReadBytes(2);
				byte sc = r.ReadByte();
				b = r.ReadBytes(r.ReadByte());
				if (b.Length == 0) break;
				var x = new byte[16];
				Array.Copy(b, 1, x, 0, b.Length - 1);
				v = new decimal(BitConverter.ToInt32(x), BitConverter.ToInt32(x, 4), BitConverter.ToInt32(x, 8), b[0] == 0, sc);
				break;
			case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0x63: case 0x23:
				bool sh = t > 0x63;
				int m = sh ? r.ReadUInt16() : r.ReadInt32();
				r.ReadBytes(5);
				if (sh && m == 0xFFFF)
				{
					if (r.ReadInt64() == -1) break;
					var ms = new MemoryStream();
					for (int c; (c = r.ReadInt32()) > 0;) ms.Write(r.ReadBytes(c));
					b = ms.ToArray();
				}
				else
				{
					int l = sh ? r.ReadUInt16() : r.ReadInt32();
					if (l == -1 || sh && l == 0xFFFF) break;
					b = r.ReadBytes(l);
				}
				v = (t is 0xA7 or 0xAF or 0x23 ? Encoding.Latin1 : Encoding.Unicode).GetString(b);
				break;
			default: throw new Exception($"Unsupported parameter type 0x{t:X2}");
		}
		return (name, v);
	}

	NpgsqlConnection Pg()
	{
		if (pg?.State != ConnectionState.Open) { pg?.Dispose(); pg = new NpgsqlConnection(Cs); pg.Open(); }
		return pg;
	}

	void Batch(string sql)
	{
		var m = CreateProc.Match(sql);
		// A batch that is not a create procedure is sent to PostgreSQL unchanged, so T-SQL that
		// PostgreSQL does not accept fails here even though SQL Server would run it.
		if (!m.Success) { Exec(sql, [], 0xFD); return; }
		var ps = string.Join(",", Regex.Matches(m.Groups[2].Value, @"@\w+").Select(x => x.Value));
		Exec("insert into tds_procs values (lower(@n), @p, @b) on conflict (name) do update set params = excluded.params, body = excluded.body",
			[("n", Name(m.Groups[1].Value)), ("p", ps), ("b", m.Groups[3].Value)], 0xFD);
		aff = -1;
	}

	void Call(string name, List<(string n, object v)> ps)
	{
		string[] decl;
		string body;
		using (var c = new NpgsqlCommand("select params, body from tds_procs where name = lower(@n)", Pg()))
		{
			c.Parameters.AddWithValue("n", name);
			using var r = c.ExecuteReader();
			if (!r.Read()) throw new Exception($"Could not find stored procedure '{name}'.");
			decl = r.GetString(0).Split(',', StringSplitOptions.RemoveEmptyEntries);
			body = r.GetString(1);
		}
		// Parameters are bound by declared name only, and a declared parameter the caller did not
		// send is bound as null instead of raising the missing-parameter error that SQL Server
		// gives.
		Exec(body, decl.Select(d => (d, ps.FirstOrDefault(p => p.n.Equals(d, StringComparison.OrdinalIgnoreCase)).v)).ToList(), 0xFF);
	}

	void Exec(string sql, List<(string n, object v)> ps, byte tok)
	{
		using var c = new NpgsqlCommand(sql, Pg());
		foreach (var (n, v) in ps)
			c.Parameters.Add(v is null or string ? new NpgsqlParameter(n, NpgsqlDbType.Unknown) { Value = v ?? DBNull.Value } : new NpgsqlParameter(n, v));
		using var r = c.ExecuteReader();
		do
		{
			int n = r.FieldCount;
			if (n == 0) continue;
			var k = new int[n];
			var sc = new int[n];
			var rows = new List<object[]>();
			for (int i = 0; i < n; i++)
				k[i] = r.GetPostgresType(i).InternalName switch
				{
					"int2" or "int4" => 1, "int8" => 2, "numeric" => 3, "float4" or "float8" => 4, "bool" => 5,
					"timestamp" or "timestamptz" or "date" => 6, _ => 0
				};
			while (r.Read())
			{
				var v = new object[n];
				for (int i = 0; i < n; i++)
				{
					v[i] = r.IsDBNull(i) ? null : k[i] switch { 0 => Convert.ToString(r.GetValue(i), Inv), 6 => r.GetDateTime(i), _ => r.GetValue(i) };
					if (v[i] is decimal x) sc[i] = Math.Max(sc[i], x.Scale);
				}
				rows.Add(v);
			}
			w.Write((byte)0x81);
			w.Write((short)n);
			for (int i = 0; i < n; i++)
			{
				w.Write(0);
				w.Write((short)1);
				w.Write(k[i] switch
				{
					1 => new byte[] { 0x26, 4 }, 2 => [0x26, 8], 3 => [0x6A, 17, 38, (byte)sc[i]], 4 => [0x6D, 8], 5 => [0x68, 1], 6 => [0x6F, 8],
					_ => [0xE7, 0x40, 0x1F, 9, 4, 0xD0, 0, 0x34]
				});
				BV(r.GetName(i));
			}
			foreach (var v in rows)
			{
				w.Write((byte)0xD1);
				for (int i = 0; i < n; i++)
				{
					if (v[i] == null) { if (k[i] == 0) w.Write((ushort)0xFFFF); else w.Write((byte)0); continue; }
					switch (k[i])
					{
						case 1: w.Write((byte)4); w.Write(Convert.ToInt32(v[i])); break;
						case 2: w.Write((byte)8); w.Write((long)v[i]); break;
						case 3:
							var m = (decimal)v[i];
							var bi = BigInteger.Parse(Math.Abs(m).ToString("F" + sc[i], Inv).Replace(".", "")).ToByteArray();
							w.Write((byte)17); w.Write(m >= 0); w.Write(bi); w.Write(new byte[16 - bi.Length]);
							break;
						case 4: w.Write((byte)8); w.Write(v[i] is float f ? double.Parse(f.ToString(Inv), Inv) : (double)v[i]); break;
						case 5: w.Write((byte)1); w.Write((bool)v[i]); break;
						case 6:
							var t = (DateTime)v[i];
							if (t.Kind == DateTimeKind.Utc) t = t.ToLocalTime();
							int days = (t.Date - T0).Days, tk = (int)Math.Round(t.TimeOfDay.Ticks * 3 / 100000.0);
							if (tk == 25920000) { days++; tk = 0; }
							w.Write((byte)8); w.Write(days); w.Write(tk);
							break;
						default:
							var s = Encoding.Unicode.GetBytes((string)v[i]);
							w.Write((ushort)s.Length); w.Write(s);
							break;
					}
				}
			}
			Done(tok, 0x11, 0xC1, rows.Count);
		} while (r.NextResult());
		r.Close();
		if (r.RecordsAffected >= 0) aff = Math.Max(aff, 0) + r.RecordsAffected;
	}
}
