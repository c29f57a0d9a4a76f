-- Stand-in for the host practice program's Access (Jet) database: only the tables and columns
-- that the program's SQL uses, on PostgreSQL. A patient's geburtsdatum is never NULL;
-- 1900-01-01 means none. Dates are timestamps, times of day are 'HH:mm' texts.
CREATE TABLE therapeut (
    id integer PRIMARY KEY,
    vorname varchar(50),
    nachname varchar(50) NOT NULL
);

CREATE TABLE patient (
    id integer PRIMARY KEY,
    nummer varchar(20),
    anrede varchar(50),
    vorname varchar(50),
    name varchar(50),
    geburtsdatum timestamp NOT NULL DEFAULT '1900-01-01',
    telefon varchar(50),
    telefon2 varchar(50),
    handy varchar(50),
    email varchar(100)
);

CREATE TABLE behandlungstermin (
    id serial PRIMARY KEY,
    datum timestamp NOT NULL,
    uhrzeit varchar(5),
    uhrzeit2 varchar(5),
    kurzbeschreibung varchar(255),
    bemerkung text,
    sync text,
    vordergrund varchar(15),
    hintergrund varchar(15),
    patient integer NOT NULL DEFAULT 0,
    art varchar(1),
    abgerechnet varchar(4) NOT NULL DEFAULT 'Nein',
    therapeut integer NOT NULL DEFAULT 0
);

CREATE TABLE behandlungsterminposition (
    id serial PRIMARY KEY,
    behandlungstermin integer NOT NULL
);

CREATE TABLE behandlungstermintherapie (
    id integer NOT NULL
);

CREATE TABLE parameter (
    bezeichnung varchar(50) PRIMARY KEY,
    wert varchar(255)
);
