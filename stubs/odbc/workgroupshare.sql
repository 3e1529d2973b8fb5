-- Stand-in for the WorkgroupShare database (an Access .mdb on the source server): the tables
-- that the contacts query reads, in PostgreSQL.
CREATE TABLE IF NOT EXISTS Users (ID integer PRIMARY KEY, LoginName text);
CREATE TABLE IF NOT EXISTS Contacts (ID integer PRIMARY KEY, Owner integer, Name text);
CREATE TABLE IF NOT EXISTS EmailAddresses (OwnerID integer, Address text);
