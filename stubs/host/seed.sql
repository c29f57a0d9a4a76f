-- Stand-in data for the host practice program's database: three therapists, a few patients and
-- appointments of today, the past week and the coming days, relative to the day the data is loaded.
INSERT INTO parameter (bezeichnung, wert) VALUES ('Crypt', 'Nein');

INSERT INTO therapeut (id, vorname, nachname) VALUES
    (1, 'Anna', 'Berger'),
    (2, 'Jonas', 'Keller'),
    (3, 'Sophie', 'Wolf');

INSERT INTO patient (id, nummer, anrede, vorname, name, geburtsdatum, telefon, telefon2, handy, email) VALUES
    (1, '1001', 'Frau', 'Maria', 'Huber', '1975-04-12', '089 123456', NULL, '0170 1234567', 'maria.huber@example.org'),
    (2, '1002', 'Herr', 'Peter', 'Wagner', '1968-11-03', '089 654321', NULL, NULL, NULL),
    (3, '1003', 'Frau', 'Lena', 'Fischer', '1900-01-01', NULL, NULL, '0151 7654321', 'lena.fischer@example.org');

INSERT INTO behandlungstermin (datum, uhrzeit, uhrzeit2, kurzbeschreibung, bemerkung, patient, art, abgerechnet, therapeut) VALUES
    (CURRENT_DATE, '09:00', '10:00', 'Erstanamnese', NULL, 1, 'B', 'Nein', 1),
    (CURRENT_DATE - 3, '11:30', '12:00', 'Akupunktur', 'Bitte Befunde mitbringen', 2, 'B', 'Nein', 1),
    (CURRENT_DATE + 2, '14:00', '15:00', 'Teambesprechung', NULL, 0, 'T', 'Nein', 1),
    (CURRENT_DATE + 1, '10:00', '10:45', 'Folgetermin', NULL, 3, 'B', 'Nein', 2),
    (CURRENT_DATE - 1, '16:00', '17:00', 'Homöopathie', NULL, 1, 'B', 'Nein', 2);
